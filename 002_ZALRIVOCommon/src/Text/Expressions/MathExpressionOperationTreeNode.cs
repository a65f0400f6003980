using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// Contains information about a parsed mathematical expressions tree node.
	/// </summary>
	public class MathExpressionOperationTreeNode : AbstractMathExpressionTreeNode, IMathExpressionContainerNode
	{
		#region Fields

		/// <summary>
		/// Each entry holds an operand and the operator in front of it; evaluation runs strictly
		/// from left to right.
		/// </summary>
		private readonly Tuple<string, AbstractMathExpressionTreeNode>[] subNodes;

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialize a new instance of the <see cref="MathExpressionOperationTreeNode"/> class.
		/// </summary>
		/// <param name="subNodes">The child mathematical expression tree nodes in this node.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if <paramref name="subNodes"/> is <c>null</c>.</exception>
		public MathExpressionOperationTreeNode(IEnumerable<Tuple<string, AbstractMathExpressionTreeNode>> subNodes)
		{
			this.subNodes = subNodes.ToArray();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Receive the unbounded integer value of this mathematical expression tree node.
		/// </summary>
		/// <param name="value">When this method returns, holds the unbounded integer value of this mathematical expression tree node if this method returns <c>true</c>, otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the mathematical expression tree node could be calculated; <c>false</c> otherwise.</returns>
		public override bool GetValue(out int value)
		{
			// Always uses the default operators, so operators defined only in a custom descriptor
			// fail here unless a context is passed.
			return this.GetValue(new MathExpressionContext(new MathExpressionDescriptor(), null), out value);
		}

		/// <summary>
		/// Receive the integer value of this mathematical expression tree node within the context of the specified mathematical expressions context.
		/// </summary>
		/// <param name="context">The mathematical expressions context with which this mathematical expression tree node is to be evaluated.</param>
		/// <param name="value">When this method returns, holds the unbounded integer value of this mathematical expression tree node if this method returns <c>true</c>, otherwise <c>0</c>.</param>
		/// <returns><c>true</c> if the mathematical expression tree node could be calculated within the context of the specified mathematical expressions context; <c>false</c> otherwise.</returns>
		public override bool GetValue(IMathExpressionContext context, out int value)
		{
			if (context == null)
			{
				context = new MathExpressionContext(new MathExpressionDescriptor(true), null);
			}

			int count = this.subNodes.Length;

			if (count > 0)
			{
				Tuple<string, AbstractMathExpressionTreeNode> subNode = this.subNodes[0];

				string firstOperatorString = subNode.Item1;
				int startIndex = 0;

				// The first operand's value becomes the start value. The loop below applies it
				// again with "\0"; the default "\0" returns its second value, so the start value
				// is unchanged.
				if (firstOperatorString == "\0")
				{
					// expression starts with a standard operator
					if (subNode.Item2.GetValue(context, out value) == false)
					{
						return false;
					}
				}
				else
				{
					// A leading sign is applied to 0, so "-x" gives 0 - x.
					value = 0;

					switch (firstOperatorString)
					{
						case "+":
						case "-":
							startIndex = 0;	// expression starts with a unary operator, include initial node in calculation
							break;

						default:
							return false;	// unsupported operator
					}
				}

				for (int i = startIndex; i < count; i++)
				{
					Tuple<string, AbstractMathExpressionTreeNode> operationTuple = this.subNodes[i];
					int subValue;
					int operationResult;

					if (operationTuple.Item2.GetValue(context, out subValue) == false)
					{
						return false;
					}

					// The descriptor's operator is tried first. The switch is used only when the
					// descriptor does not define that operator.
					if (context.GetBinaryOperatorResult(operationTuple.Item1, value, subValue, out operationResult) == true)
					{
						value = operationResult;
					}
					else
					{
						switch (operationTuple.Item1)
						{
							case "+":
								value = value + subValue;
								break;

							case "-":
								value = value - subValue;
								break;

							case "*":
								value = value * subValue;
								break;

							// A zero divisor throws DivideByZeroException rather than returning
							// false.
							case "/":
								value = value / subValue;
								break;

							case "%":
								value = value % subValue;
								break;

							case "<<":
								value = value << subValue;
								break;

							case ">>":
								value = value >> subValue;
								break;

							default:
								return false;
						}
					}
				}

				return true;
			}

			// An empty node evaluates to 0 and counts as success.
			value = 0;

			return true;
		}

		/// <summary>
		/// The text is built from operators and operands only. Grouping made by priority is not
		/// printed, and brackets appear only where bracket nodes exist.
		/// </summary>
		public override void BuildString(StringBuilder stringBuilder)
		{
			bool firstNode = true;

			foreach (Tuple<string, AbstractMathExpressionTreeNode> subNode in this.subNodes)
			{
				if (firstNode == true)
				{
					// "\0" is not printable, so it is left out; a leading "+" or "-" is written.
					if (subNode.Item1 != "\0")
					{
						stringBuilder.Append(subNode.Item1);	// only insert non-standard operators
					}
				}
				else
				{
					stringBuilder.Append(subNode.Item1);
				}

				subNode.Item2.BuildString(stringBuilder);
				firstNode = false;
			}
		}

		public IEnumerable<AbstractMathExpressionTreeNode> EnumerateSubNodes()
		{
			foreach (Tuple<string, AbstractMathExpressionTreeNode> subNode in this.subNodes)
			{
				yield return subNode.Item2;
			}
		}

		#endregion
	}
}
