/*
 * Evaluation hooks for expressions: the integer value of a referenced object and the result of a
 * binary operator, each returned through a bool and an out parameter.
 */
namespace ZALRIVO.Common.Text.Expressions {
	public interface IMathExpressionContext {
		bool GetReferencedValue(object referenceObject, out int value);
		bool GetBinaryOperatorResult(string operatorString, int value1, int value2, out int result);
	}
}
