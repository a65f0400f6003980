/*
 * Contract for expression tree nodes that expose their child nodes as a sequence.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Text.Expressions {
	public interface IMathExpressionContainerNode {
		IEnumerable<AbstractMathExpressionTreeNode> EnumerateSubNodes();
	}
}
