using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// Holds one operand and evaluates it negated; it prints as "-" followed by the operand.
	/// </summary>
	public class MathExpressionNegationTreeNode : AbstractMathExpressionTreeNode, IMathExpressionContainerNode
	{
		#region Fields

		private readonly AbstractMathExpressionTreeNode subNode;

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialize a new instance of the <see cref="MathExpressionNegationTreeNode"/> class.
		/// </summary>
		/// <param name="subNode">The child node of the negated node tree node.</param>
		public MathExpressionNegationTreeNode(AbstractMathExpressionTreeNode subNode)
		{
			this.subNode = subNode;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Receive the unbounded integer value of this mathematical expression tree node.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the mathematical expression tree node could be calculated; <c>false</c> otherwise.
		/// </returns>
		public override bool GetValue(out int value)
		{
			if (this.subNode.GetValue(out value) == true)
			{
				// Arithmetic is unchecked by default, so negating int.MinValue gives int.MinValue.
				value = -value;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Receive the integer value of this mathematical expression tree node within the context of the specified mathematical expressions context.
		/// </summary>
		/// <returns><c>true</c> if the mathematical expression tree node could be calculated within the context of the specified mathematical expressions context; <c>false</c> otherwise.
		/// </returns>
		public override bool GetValue(IMathExpressionContext context, out int value)
		{
			if (this.subNode.GetValue(context, out value) == true)
			{
				value = -value;

				return true;
			}

			return false;
		}

		public override void BuildString(StringBuilder stringBuilder)
		{
			stringBuilder.Append('-');

			this.subNode.BuildString(stringBuilder);
		}

		public IEnumerable<AbstractMathExpressionTreeNode> EnumerateSubNodes()
		{
			yield return this.subNode;
		}

		#endregion
	}
}
