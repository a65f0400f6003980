/*
 * Holds one operand text and turns it into a number: text that int.TryParse accepts gives that
 * value, and otherwise the context overload asks the context to resolve the text.
 */
using System.Linq;
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
	public class MathExpressionLiteralTreeNode : AbstractMathExpressionTreeNode
	{
		public readonly string Literal;

		public MathExpressionLiteralTreeNode(string literal)
		{
			this.Literal = literal;
		}

		public override bool GetValue(out int value)
		{
			return int.TryParse(this.Literal, out value);
		}

		public override bool GetValue(IMathExpressionContext context, out int value)
		{
			if (int.TryParse(this.Literal, out value) == true)
			{
				return true;
			}

			// With no context, non-numeric text such as "width" fails, and value keeps the 0 set
			// by TryParse.
			if (context != null)
			{
				return context.GetReferencedValue(this.Literal, out value);
			}

			return false;
		}

		public override void BuildString(StringBuilder stringBuilder)
		{
			stringBuilder.Append(this.Literal);
		}
	}
}
