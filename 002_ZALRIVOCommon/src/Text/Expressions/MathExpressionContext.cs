using System;

namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// Supplies name resolution and operator results during evaluation. The lookup delegate may be
	/// null; names then never resolve.
	/// </summary>
	public class MathExpressionContext : IMathExpressionContext
	{
		#region Fields

		private readonly IMathExpressionDescriptor expressionDescriptor;
		private readonly GetReferencedValueDelegate getReferencedValueFunction;

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialize a new instance of the <see cref="MathExpressionContext"/> class.
		/// </summary>
		/// <param name="expressionDescriptor">The mathematical expressions descriptor to use within the mathematical expressions context.</param>
		/// <param name="getReferencedValueFunction">A function that retrieves the value of a referenced object.</param>
		public MathExpressionContext(IMathExpressionDescriptor expressionDescriptor, GetReferencedValueDelegate getReferencedValueFunction)
		{
			if (expressionDescriptor == null)
			{
				throw new ArgumentNullException("expressionDescriptor");
			}

			this.expressionDescriptor = expressionDescriptor;
			this.getReferencedValueFunction = getReferencedValueFunction;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Receive the integer value of an object.
		/// </summary>
		/// <param name="referenceObject">The object refering to the value to retrieve.</param>
		/// <param name="value">When this method returns, holds the integer value of the referenced object, if this methos returns <c>true</c>; otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the value retrieval for the referenced object was successul; <c>false</c> otherwise.</returns>
		public bool GetReferencedValue(object referenceObject, out int value)
		{
			// Without a lookup, every non-numeric literal fails to evaluate.
			if (this.getReferencedValueFunction != null)
			{
				return this.getReferencedValueFunction(referenceObject, out value);
			}

			value = 0;

			return false;
		}

		/// <summary>
		/// Calculate a binary mathematical operator result value.
		/// </summary>
		/// <param name="operatorString">The mathematical operator to evaluate.</param>
		/// <param name="value1">The first value in the mathematical operation.</param>
		/// <param name="value2">The second value in the mathematical operation.</param>
		/// <param name="result">When this method returns, holds the result of the mathematical operation if it is supported by this mathematical expression descriptor, if this methos returns <c>true</c>; otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the mathematical operator is supported by this mathematical expression descriptor; <c>false</c> otherwise.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown if the specified <paramref name="operatorString"/> cannot be found.</exception>
		public bool GetBinaryOperatorResult(string operatorString, int value1, int value2, out int result)
		{
			// Returns false for an operator the descriptor does not define. The operation node
			// then falls back to its own built-in operators.
			return this.expressionDescriptor.GetBinaryOperatorResult(operatorString, value1, value2, out result);
		}

		#endregion

		#region Delegates

		/// <summary>
		/// A function that receives the integer value of an object.
		/// </summary>
		/// <param name="referenceObject">The object refering to the value to retrieve.</param>
		/// <param name="value">When this method returns, holds the integer value of the referenced object, if this methos returns <c>true</c>; otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the value retrieval for the referenced object was successul; <c>false</c> otherwise.</returns>
		public delegate bool GetReferencedValueDelegate(object referenceObject, out int value);

		#endregion
	}
}
