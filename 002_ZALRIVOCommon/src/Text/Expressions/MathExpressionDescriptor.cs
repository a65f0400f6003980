using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// A default-capable mathematical expressions descriptor class.
	/// </summary>
	/// <remarks>This class defines a mathematical expressions descriptor that contains default mathematical operators
	/// for addition, subtraction, multiplication, and division, where multiplication and division operators
	/// have a higher evaluation priority than addition and subtraction.
	/// 
	/// It also contains support for parenthesis, to override default mathemetical operator evaluation priorities.</remarks>
	public class MathExpressionDescriptor : IMathExpressionDescriptor
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of the <see cref="MathExpressionDescriptor"/> class.
		/// </summary>
		public MathExpressionDescriptor() : this(true)
		{
		}

		#endregion

		#region Fields

		private readonly Dictionary<string, Tuple<uint, GetBinaryOperatorResultDelegate>> operators = new Dictionary<string, Tuple<uint, GetBinaryOperatorResultDelegate>>();
		/// <summary>
		/// Keyed by opening character. The opening and closing characters of one pair must differ,
		/// because the end check runs first.
		/// </summary>
		private readonly Dictionary<char, char> blockEndDelimitersByStartDelimiters = new Dictionary<char, char>();

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialize a new instance of the <see cref="MathExpressionDescriptor"/> class.
		/// </summary>
		/// <param name="createDefaultOperators">If <c>true</c> the default mathematical expression operators are already defined.</param>
		public MathExpressionDescriptor(bool createDefaultOperators)
		{
			if (createDefaultOperators == true)
			{
				// Both default bracket pairs evaluate the same way; the pair is kept only for
				// printing.
				this.AddBlockDelimiters('{', '}');
				this.AddBlockDelimiters('(', ')');

				// The "\0" operator returns its second value, so applying it to an operand simply
				// yields that operand. It shares the tightest priority with *, / and %.
				this.AddOperator('\0', 1, (value1, value2) => value2);	// unary
				this.AddOperator('*', 1, (value1, value2) => (value1 * value2));
				// Integer division truncates toward zero, and a zero divisor throws
				// DivideByZeroException. For example, 7/2 gives 3.
				this.AddOperator('/', 1, (value1, value2) => (value1 / value2));
				this.AddOperator('%', 1, (value1, value2) => (value1 % value2));

				// A lower number is evaluated earlier. The defaults give * / % at 1, then + - at
				// 2, then shifts at 3, so 1<<2+1 is 1<<3, which is 8.
				this.AddOperator('+', 2, (value1, value2) => (value1 + value2));
				this.AddOperator('-', 2, (value1, value2) => (value1 - value2));

				// In C#, the shift count of an int uses only its low five bits, so 1<<33 gives 2.
				this.AddOperator("<<", 3, (value1, value2) => (value1 << value2));
				this.AddOperator(">>", 3, (value1, value2) => (value1 >> value2));
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Add a block starting and ending delimiter to a mathematical expressions descriptor.
		/// </summary>
		/// <remarks>Block delimiters define the character or characters that delimit an mathematical expressions block.
		/// Block delimiters define how multiple operators are combined in the evaluation of a mathematical expression.</remarks>
		/// <param name="start">The character or characters that denote the starting delimiter of an mathematical expressions block.</param>
		/// <param name="end">The character or characters that denote the ending delimiter of an mathematical expressions block.</param>
		public void AddBlockDelimiters(char start, char end)
		{
			// Dictionary.Add throws ArgumentException for an opening character that is already
			// registered.
			this.blockEndDelimitersByStartDelimiters.Add(start, end);
		}

		/// <summary>
		/// Add a mathematical operator priority and binary operator result function to a mathematical expressions descriptor.
		/// </summary>
		/// <param name="operatorCharacter">The character that is used represent the specified mathematical operator.</param>
		/// <param name="priority">The order in which an operation shall be evaluated, as the mathematical operator relates to other mathematical operators defined within the specified mathematical expression.</param>
		/// <param name="getResultFunction">The function that returns the result of a binary mathematical expression bound to this mathematical operator priority.</param>
		public void AddOperator(char operatorCharacter, uint priority, GetBinaryOperatorResultDelegate getResultFunction)
		{
			this.operators.Add(operatorCharacter.ToString(), new Tuple<uint, GetBinaryOperatorResultDelegate>(priority, getResultFunction));
		}

		/// <summary>
		/// Add a mathematical operator priority and binary operator result function to a mathematical expressions descriptor.
		/// </summary>
		/// <param name="operatorString">The characters that is used represent the specified mathematical operator.</param>
		/// <param name="priority">The order in which an operation shall be evaluated, as the mathematical operator relates to other mathematical operators defined within the specified mathematical expression.</param>
		/// <param name="getResultFunction">The function that returns the result of a binary mathematical expression bound to this mathematical operator priority.</param>
		public void AddOperator(string operatorString, uint priority, GetBinaryOperatorResultDelegate getResultFunction)
		{
			// Throws ArgumentException for an operator string that is already defined, including
			// one of the defaults.
			this.operators.Add(operatorString, new Tuple<uint, GetBinaryOperatorResultDelegate>(priority, getResultFunction));
		}

		public bool GetBlockDelimiter(char blockStartDelimiter, out char blockEndDelimiter)
		{
			return this.blockEndDelimitersByStartDelimiters.TryGetValue(blockStartDelimiter, out blockEndDelimiter);
		}

		/// <summary>
		/// Enumerate all mathematical operators defined in a mathematical expressions descriptor.
		/// </summary>
		/// <returns>Returns an enumeration of all mathematical operator.</returns>
		public IEnumerable<string> EnumerateOperators()
		{
			foreach (string operatorString in this.operators.Keys)
			{
				yield return operatorString;
			}
		}

		/// <summary>
		/// Test if the specified operator string constitues a valid mathematical expression operator within the current mathematical expressions descriptor context.
		/// </summary>
		/// <param name="operatorString">The mathematical expression operator characters to test.</param>
		/// <returns><c>true</c> if the specified <paramref name="operatorString"/> is a valid mathematical expression operator within the current mathematical expressions descriptor context; <c>false</c> otherwise.</returns>
		public bool IsOperator(string operatorString)
		{
			return this.operators.ContainsKey(operatorString);
		}

		/// <summary>
		/// Receive the order in which a mathematical expression operator is evaluated relative to other mathematical operators without a parent operator group defined for the current mathematical expressions descriptor context.
		/// </summary>
		/// <param name="operatorString">The mathematical expression operator for which the priority is required.</param>
		/// <param name="priority">When this method returns, holds an integer value containing the priority of the specified mathematical operator if this method returns <c>true</c>, otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the mathematical expression operator priority could be determined within the current mathematical expressions descriptor context; <c>false</c> otherwise.</returns>
		public bool GetOperatorPriority(string operatorString, out uint priority)
		{
			Tuple<uint, GetBinaryOperatorResultDelegate> resultTuple;

			if (this.operators.TryGetValue(operatorString, out resultTuple) == true)
			{
				priority = resultTuple.Item1;

				return true;
			}

			priority = 0;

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
			Tuple<uint, GetBinaryOperatorResultDelegate> resultTuple;

			if (this.operators.TryGetValue(operatorString, out resultTuple) == true)
			{
				result = resultTuple.Item2(value1, value2);

				return true;
			}

			result = 0;

			return false;
		}

		#endregion

		#region Delegates

		/// <summary>
		/// A function that returns an mathematical operators result for the current mathematical expressions context.
		/// </summary>
		/// <param name="value1">The first value in the mathematical operation.</param>
		/// <param name="value2">The second value in the mathematical operation.</param>
		/// <returns>Returns the result value of the specified mathematical operation.</returns>
		public delegate int GetBinaryOperatorResultDelegate(int value1, int value2);

		#endregion
	}
}
