/*
 * Wraps one sub-expression in a pair of bracket characters. Both GetValue overloads return the
 * sub-node's result unchanged, so the brackets affect only the text that BuildString writes around
 * the sub-node's own output.
 */
using System.Collections.Generic;
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
	public class MathExpressionBracketTreeNode : AbstractMathExpressionTreeNode, IMathExpressionContainerNode
	{
		private readonly char openingBracket;
		private readonly char closingBracket;

		private readonly AbstractMathExpressionTreeNode subNode;

		public MathExpressionBracketTreeNode(char openingBracket, char closingBracket, AbstractMathExpressionTreeNode subNode)
		{
			this.openingBracket = openingBracket;
			this.closingBracket = closingBracket;
			this.subNode = subNode;
		}

		public override bool GetValue(out int value)
		{
			return this.subNode.GetValue(out value);
		}

		public override bool GetValue(IMathExpressionContext context, out int value)
		{
			return this.subNode.GetValue(context, out value);
		}

		public override void BuildString(StringBuilder stringBuilder)
		{
			stringBuilder.Append(this.openingBracket);
			this.subNode.BuildString(stringBuilder);
			stringBuilder.Append(this.closingBracket);
		}

		public IEnumerable<AbstractMathExpressionTreeNode> EnumerateSubNodes()
		{
			// Exactly one child is exposed, so code that walks container nodes reaches the inner
			// expression.
			yield return this.subNode;
		}
	}
}
