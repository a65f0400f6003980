/*
 * Default parser: it uses the built-in descriptor unless one is passed in, and it turns a single
 * operand and its leading operator into a node.
 */
namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// A default mathematical expressions parser class.
	/// </summary>
	public class MathExpressionParser : AbstractMathExpressionParser
	{
		public MathExpressionParser() : base(new MathExpressionDescriptor(true))
		{
		}

		public MathExpressionParser(IMathExpressionDescriptor expressionDescriptor) : base(expressionDescriptor)
		{
		}

		/// <summary>
		/// Only single operands reach this. The empty marker and "+" pass the node through
		/// unchanged, and "-" wraps it in a negation.
		/// </summary>
		protected override bool CreateNode(string operatorString, AbstractMathExpressionTreeNode originalBlockNode, out AbstractMathExpressionTreeNode blockNode)
		{
			switch (operatorString)
			{
				case "\0":
				case "+":
					blockNode = originalBlockNode;

					return true;

				case "-":
					blockNode = new MathExpressionNegationTreeNode(originalBlockNode);

					return true;

				// Any other leading operator fails, so parsing "*3" makes Parse return null.
				default:
					blockNode = null;

					return false;
			}
		}
	}
}
