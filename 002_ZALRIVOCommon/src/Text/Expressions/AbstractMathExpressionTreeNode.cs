/*
 * Base for math expression tree nodes: GetValue computes an integer, with or without a context,
 * and returns whether it succeeded; ToString renders a node through BuildString into a new
 * StringBuilder.
 */
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
    public abstract class AbstractMathExpressionTreeNode
    {
        #region Calculation
        public abstract bool GetValue(out int value);

        public abstract bool GetValue(IMathExpressionContext context, out int value);
        #endregion

        public abstract void BuildString(StringBuilder stringBuilder);

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            BuildString(stringBuilder);

            return stringBuilder.ToString();
        }
    }
}
