/*
 * Describes an expression syntax: its operators, their priorities, the integer results of binary
 * operators, and the closing character that matches a given block-start character.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Text.Expressions {
	public interface IMathExpressionDescriptor {
		IEnumerable<string> EnumerateOperators();
		bool IsOperator(string operatorString);
		bool GetOperatorPriority(string operatorString, out uint priority);
		bool GetBinaryOperatorResult(string operatorString, int value1, int value2, out int result);
		bool GetBlockDelimiter(char blockStartDelimiter, out char blockEndDelimiter);
	}
}
