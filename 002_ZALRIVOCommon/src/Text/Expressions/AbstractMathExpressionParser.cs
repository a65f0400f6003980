using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALRIVO.Common.Text.Expressions
{
	/// <summary>
	/// A mathematical expressions parser base class.
	/// </summary>
	public abstract class AbstractMathExpressionParser
	{
		#region Fields

		/// <summary>
		/// Supplies operator priorities, operator lookup and bracket pairs; it is fixed for the
		/// life of the parser.
		/// </summary>
		private readonly IMathExpressionDescriptor expressionDescriptor;
		/// <summary>
		/// Holds every character that appears in any defined operator. A character in this set ends
		/// the current literal, so a defined operator character can never be part of a name.
		/// </summary>
		private readonly HashSet<char> operatorCharacters = new HashSet<char>();

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialize a new instance of the <see cref="AbstractMathExpressionParser"/> class.
		/// </summary>
		/// <param name="expressionDescriptor">The mathematical expression descriptor to use.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="expressionDescriptor"/> is <c>null</c>.</exception>
		protected AbstractMathExpressionParser(IMathExpressionDescriptor expressionDescriptor)
		{
			if (expressionDescriptor == null)
			{
				throw new ArgumentNullException("expressionDescriptor");
			}

			this.expressionDescriptor = expressionDescriptor;

			// Operators are read once here, so operators added to the descriptor after this point
			// are not recognised as operator characters.
			foreach (string operatorString in expressionDescriptor.EnumerateOperators())
			{
				for (int i = 0; i < operatorString.Length; i++)
				{
					char operatorCharacter = operatorString[i];

					this.operatorCharacters.Add(operatorCharacter);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Parse a mathematical expression string into a mathematical expressions tree structure.
		/// </summary>
		/// <param name="expressionString">The mathematical expression string to parse.</param>
		/// <returns>Returns a mathematical expressions tree structure instance if the mathematical expression string was successfully parsed, otherwise <c>null</c>.</returns>
		/// <exception cref="System.FormatException">Thrown if the mathematical expression string contains invalid characters or operator sequences, such as invalid consecutive operators.</exception>
		public AbstractMathExpressionTreeNode Parse(string expressionString)
		{
			// Shared by reference with every nested ParseBlock call, so a bracket's inner parse
			// moves the outer position past its closing delimiter.
			uint cursor = 0;

			Tuple<string, AbstractMathExpressionTreeNode>[] blockNodes;

			AbstractMathExpressionTreeNode node;

			// '\0' serves as the end delimiter of the top level. The string normally ends by
			// running out of characters rather than by meeting it.
			if (this.ParseBlock(expressionString, '\0', ref cursor, out blockNodes) == true &&
				this.AssembleSubNodes(blockNodes, out node) == true)
			{
				return node;
			}

			// Returned for empty or whitespace-only input, for a trailing operator, for an unknown
			// operator, or for a unary operator the subclass rejects.
			return null;
		}

		/// <summary>
		/// Turns the collected literal characters into a node and always empties the builder.
		/// Returns false when only whitespace was collected, so an operator with no literal before
		/// it, such as a leading sign, adds no node.
		/// </summary>
		private bool CreateBlock(StringBuilder blockStringBuilder, out AbstractMathExpressionTreeNode blockNode)
		{
			if (blockStringBuilder.Length > 0)
			{
				// Whitespace around a literal is trimmed, but inner whitespace is kept. "a b"
				// becomes the single literal "a b".
				string blockString = blockStringBuilder.ToString().Trim();

				blockStringBuilder.Clear();

				if (string.IsNullOrEmpty(blockString) == false)
				{
					return this.CreateNodeFromLiteral(blockString, out blockNode);
				}
			}

			blockNode = null;

			return false;
		}

		/// <summary>
		/// Create a mathematical expression tree node from a list of nodes with associated mathematical operators.
		/// </summary>
		/// <param name="expressionTreeNodes">A list of tuples containing the mathematical operator with which a mathematical expression tree node is to be associated.</param>
		/// <param name="combinedExpressionTreeNode">When this method returns, holds a mathematical expression tree node created from the <paramref name="expressionTreeNodes"/> and their mathematical operators if this method returns <c>true</c>, otherwise <c>null</c>.</param>
		/// <returns>Returns <c>true</c> if a mathematical expression tree node could be created from the <paramref name="expressionTreeNodes"/> and their mathematical operators otherwise <c>false</c>.</returns>
		protected virtual bool CreateNode(List<Tuple<string, AbstractMathExpressionTreeNode>> expressionTreeNodes, out AbstractMathExpressionTreeNode combinedExpressionTreeNode)
		{
			int count = expressionTreeNodes.Count;

			// A single entry is treated as unary, so that a sign like "-x" can become a negation
			// node. Two or more entries form an operation node evaluated from left to right.
			switch (count)
			{
				case 0:
					combinedExpressionTreeNode = null;

					return false;

				case 1:
					Tuple<string, AbstractMathExpressionTreeNode> creationArgumentsTuple = expressionTreeNodes[0];

					return this.CreateNode(creationArgumentsTuple.Item1, creationArgumentsTuple.Item2, out combinedExpressionTreeNode);

				default:
					combinedExpressionTreeNode = new MathExpressionOperationTreeNode(expressionTreeNodes);

					return true;
			}
		}

		/// <summary>
		/// Create a mathematical expression node that defines a mathematical expression bracket.
		/// </summary>
		/// <param name="openingBracket">The character representing the opening bracket.</param>
		/// <param name="closingBracket">The character representing the closing bracket.</param>
		/// <param name="subNode">The node that the mathematical expression bracket is to contain.</param>
		/// <param name="bracketNode">When this method returns, holds a node that defines a mathematical expression bracket if this method returns <c>true</c>, otherwise <c>null</c>.</param>
		/// <returns>Returns <c>true</c> if a node defining the specified mathematical expression bracket could be created from the <paramref name="subNode"/> and along with unary operator present in the original mathematical expression, otherwise <c>false</c>.</returns>
		protected virtual bool CreateBracketNode(char openingBracket, char closingBracket, AbstractMathExpressionTreeNode subNode, out AbstractMathExpressionTreeNode bracketNode)
		{
			// A bracket whose contents could not be assembled yields no node. The caller then
			// fails the whole parse.
			if (subNode != null)
			{
				bracketNode = new MathExpressionBracketTreeNode(openingBracket, closingBracket, subNode);

				return true;
			}

			bracketNode = null;

			return false;
		}

		/// <summary>
		/// Create a mathematical expression node from a literal encountered within a mathematical expression.
		/// </summary>
		/// <param name="blockString">The literal block from which a mathematical expression node is to be created.</param>
		/// <param name="blockNode">When this method returns, holds a mathematical expression node if this method returns <c>true</c>, otherwise <c>null</c>.</param>
		/// <returns>Returns <c>true</c> if a mathematical expression node could be created from the literal; otherwise <c>false</c>.</returns>
		protected virtual bool CreateNodeFromLiteral(string blockString, out AbstractMathExpressionTreeNode blockNode)
		{
			blockNode = new MathExpressionLiteralTreeNode(blockString);

			return true;
		}

		/// <summary>
		/// Assemble the specified nodes and their associated mathematical operators into a mathematical expression tree node based on the specified mathematical expression descriptor..
		/// </summary>
		/// <param name="subNodes">A collection of tuples containing the mathematical operator with which a mathematical expression tree node is to be associated.</param>
		/// <param name="node">When this method returns, holds the root node of a mathematical expressions tree constructed from the <paramref name="subNodes"/> and their mathematical operators if this method returns <c>true</c>, otherwise <c>null</c>.</param>
		/// <returns>Returns <c>true</c> if the <paramref name="subNodes"/> could be successfully assembled into a mathematical expressions tree; otherwise <c>false</c>.</returns>
		/// <exception cref="System.FormatException">Thrown if the mathematical expression string contains invalid characters or operator sequences, such as invalid consecutive operators.</exception>
		private bool AssembleSubNodes(IEnumerable<Tuple<string, AbstractMathExpressionTreeNode>> subNodes, out AbstractMathExpressionTreeNode node)
		{
			// Each entry pairs an operand with the operator written in front of it. The first
			// entry of a list carries "\0", which means "no operator".
			List<Tuple<string, AbstractMathExpressionTreeNode>> operationArguments = new List<Tuple<string, AbstractMathExpressionTreeNode>>();
			// Each stacked entry holds an outer operand list together with the operator that will
			// join the result of the inner list to it. Pushing starts a tighter-binding group;
			// popping closes it.
			Stack<Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>>> parentOperationArgumentsStack = new Stack<Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>>>();
			Tuple<string, AbstractMathExpressionTreeNode>[] blockNodeArray = subNodes.ToArray();
			int blockCount = blockNodeArray.Length;

			if (blockCount > 0)
			{
				Tuple<string, AbstractMathExpressionTreeNode> blockNode1 = blockNodeArray[0];
				// Holds the priority of the operator in front of the pending operand. The maximum
				// value makes the first real operator always open a group.
				uint blockNode1NextOperatorPriority = uint.MaxValue;

				// A lower priority number binds tighter. For example, 1+2*3 with + at 2 and * at
				// 1: "+" opens a group, and "*" opens a nested group [2,*3]. At the end [2,*3] is
				// folded into the "+" entry, giving 1+(2*3).
				for (int i = 1; i < blockCount; i++)
				{
					Tuple<string, AbstractMathExpressionTreeNode> blockNode2 = blockNodeArray[i];
					string newNextOperatorString = blockNode2.Item1;
					uint newNextOperatorPriority;

					// An operator the descriptor does not know fails the whole assembly.
					if (this.expressionDescriptor.GetOperatorPriority(newNextOperatorString, out newNextOperatorPriority) == false)
					{
						node = null;

						return false;
					}

					// The new operator binds tighter than the current one. The pending operand
					// begins a new inner list, and the outer list waits on the stack under the
					// pending operand's operator.
					if (blockNode1NextOperatorPriority > newNextOperatorPriority)
					{
						parentOperationArgumentsStack.Push(new Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>>(blockNode1.Item1, operationArguments));
						operationArguments = new List<Tuple<string, AbstractMathExpressionTreeNode>>()
							{
								new Tuple<string, AbstractMathExpressionTreeNode>("\0", blockNode1.Item2),		
							};

						blockNode1 = blockNode2;
						blockNode1NextOperatorPriority = newNextOperatorPriority;
					}
					else if (blockNode1NextOperatorPriority < newNextOperatorPriority)
					{
						operationArguments.Add(blockNode1);

						AbstractMathExpressionTreeNode combinedNode;

						if (this.CreateNode(operationArguments, out combinedNode) == false)
						{
							node = null;

							return false;
						}

						// With an empty stack, an empty top-level list is created so that the
						// closed group becomes its first operand under "\0".
						Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>> parentOperationArgumentsTuple = parentOperationArgumentsStack.Count > 0
							? parentOperationArgumentsStack.Pop()
							: new Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>>("\0", new List<Tuple<string, AbstractMathExpressionTreeNode>>());
						operationArguments = parentOperationArgumentsTuple.Item2;
						Tuple<string, AbstractMathExpressionTreeNode> intermediateNode = new Tuple<string, AbstractMathExpressionTreeNode>(parentOperationArgumentsTuple.Item1, combinedNode);

						// The empty top-level list takes the closed group as its first operand. A
						// parent list that holds operands gets the closed group back as its pending
						// operand, and the current operator is compared again against the parent
						// list's operator, which may close that list too.
						if (operationArguments.Count == 0 ||
							this.expressionDescriptor.GetOperatorPriority(parentOperationArgumentsTuple.Item1, out blockNode1NextOperatorPriority) == false)
						{
							operationArguments.Add(intermediateNode);

							blockNode1 = blockNode2;
							blockNode1NextOperatorPriority = newNextOperatorPriority;
						}
						else
						{
							blockNode1 = intermediateNode;
							i--;
						}
					}
					else
					{
						operationArguments.Add(blockNode1);

						blockNode1 = blockNode2;
						blockNode1NextOperatorPriority = newNextOperatorPriority;
					}
				}

				if (blockNode1 != null)
				{
					operationArguments.Add(blockNode1);

					// Closes every group still open, from the innermost outwards, so that the
					// result is one list for the top level.
					while (parentOperationArgumentsStack.Count > 0)
					{
						AbstractMathExpressionTreeNode combinedNode;

						if (this.CreateNode(operationArguments, out combinedNode) == false)
						{
							node = null;

							return false;
						}

						Tuple<string, List<Tuple<string, AbstractMathExpressionTreeNode>>> parentOperationArgumentsTuple = parentOperationArgumentsStack.Pop();
						operationArguments = parentOperationArgumentsTuple.Item2;
						Tuple<string, AbstractMathExpressionTreeNode> intermediateNode = new Tuple<string, AbstractMathExpressionTreeNode>(parentOperationArgumentsTuple.Item1, combinedNode); 

						operationArguments.Add(intermediateNode);
					}
				}
			}

			int operationArgumentCount = operationArguments.Count;

			switch (operationArgumentCount)
			{
				case 0:
					node = null;

					return false;

				case 1:
					Tuple<string, AbstractMathExpressionTreeNode> creationArgumentsTuple = operationArguments[0];

					return this.CreateNode(creationArgumentsTuple.Item1, creationArgumentsTuple.Item2, out node);

				default:
					return this.CreateNode(operationArguments, out node);
			}
		}

		/// <summary>
		/// Scans from cursor up to expectedBlockEndDelimiter or to the end of the string. It
		/// produces operand nodes, each tagged with the operator written in front of it, and
		/// recurses into brackets. Returns false if no operand was found.
		/// </summary>
		private bool ParseBlock(string expressionString, char expectedBlockEndDelimiter, ref uint cursor, out Tuple<string, AbstractMathExpressionTreeNode>[] blockNodes)
		{
			List<Tuple<string, AbstractMathExpressionTreeNode>> resolvedBlockNodes = new List<Tuple<string, AbstractMathExpressionTreeNode>>();
			bool lastCharacterWasOperator = false;
			StringBuilder blockStringBuilder = new StringBuilder();
			StringBuilder operatorStringBuilder = new StringBuilder();

			int length = expressionString.Length;

			while (cursor < length)
			{
				char currentCharacter = expressionString[(int)cursor];

				// The end delimiter is checked before bracket and operator characters, so a
				// closing character is never taken as an operator.
				if (currentCharacter == expectedBlockEndDelimiter)
				{
					string previousOperatorString;

					if (this.GetOperatorString(operatorStringBuilder, out previousOperatorString) == false)
					{
						blockNodes = null;
						return false;
					}

					AbstractMathExpressionTreeNode preceedingBlockNode;

					if (this.CreateBlock(blockStringBuilder, out preceedingBlockNode) == true)
					{
						resolvedBlockNodes.Add(new Tuple<string, AbstractMathExpressionTreeNode>(previousOperatorString, preceedingBlockNode));
					}

					cursor++;

					blockNodes = resolvedBlockNodes.ToArray();

					return true;
				}
				else if (char.IsWhiteSpace(currentCharacter) == false)
				{
					char innerBlockEndDelimiter;

					// An opening bracket starts a nested parse. The resulting bracket node takes
					// the operator collected before it, or "\0" if none was collected.
					if (this.expressionDescriptor.GetBlockDelimiter(currentCharacter, out innerBlockEndDelimiter) == true)
					{
						cursor++; // move the cursor to the first character of the inner mathematical expression string.

						Tuple<string, AbstractMathExpressionTreeNode>[] innerBlockNodes;
						AbstractMathExpressionTreeNode innerBlockNode;

						if (this.ParseBlock(expressionString, innerBlockEndDelimiter, ref cursor, out innerBlockNodes) == true &&
							this.AssembleSubNodes(innerBlockNodes, out innerBlockNode) == true)
						{
							AbstractMathExpressionTreeNode bracketNode;

							if (this.CreateBracketNode(currentCharacter, innerBlockEndDelimiter, innerBlockNode, out bracketNode) == false)
							{
								blockNodes = null;
								return false;
							}

							string operatorString;

							if (this.GetOperatorString(operatorStringBuilder, out operatorString) == false)
							{
								blockNodes = null;
								return false;
							}

							resolvedBlockNodes.Add(new Tuple<string, AbstractMathExpressionTreeNode>(operatorString, bracketNode));
							operatorStringBuilder.Clear();
							lastCharacterWasOperator = false;
						}
						else
						{
							blockNodes = null;
							return false;
						}
					}
					else if (this.operatorCharacters.Contains(currentCharacter) == true)
					{
						// The first operator character after an operand flushes that operand with
						// the operator in front of it. Consecutive operator characters then build
						// one operator string such as "<<", which must match a defined operator
						// exactly.
						if (lastCharacterWasOperator == false)
						{
							string operatorString;

							if (this.GetOperatorString(operatorStringBuilder, out operatorString) == false)
							{
								blockNodes = null;
								return false;
							}

							AbstractMathExpressionTreeNode blockNode;

							if (this.CreateBlock(blockStringBuilder, out blockNode) == true)
							{
								resolvedBlockNodes.Add(new Tuple<string, AbstractMathExpressionTreeNode>(operatorString, blockNode));
							}

							// The operator has been consumed by the flushed operand; a new
							// operator string starts here.
							operatorStringBuilder.Clear();
						}

						operatorStringBuilder.Append(currentCharacter);
						lastCharacterWasOperator = true;
						cursor++;
					}
					else
					{
						lastCharacterWasOperator = false;

						blockStringBuilder.Append(currentCharacter);
						cursor++;
					}
				}
				else
				{
					// Whitespace breaks a run of operator characters. "< <" therefore gives two
					// separate "<" operators instead of "<<".
					lastCharacterWasOperator = false;

					blockStringBuilder.Append(currentCharacter);
					cursor++;
				}
			}

			if (blockStringBuilder.Length > 0)
			{
				AbstractMathExpressionTreeNode blockNode;

				if (this.CreateBlock(blockStringBuilder, out blockNode) == true)
				{
					string operatorString;

					if (this.GetOperatorString(operatorStringBuilder, out operatorString) == false)
					{
						blockNodes = null;
						return false;
					}

					resolvedBlockNodes.Add(new Tuple<string, AbstractMathExpressionTreeNode>(operatorString, blockNode));
				}
			}
			else if (operatorStringBuilder.Length > 0)
			{
				blockNodes = null;
				return false;
			}

			if (resolvedBlockNodes.Count > 0)
			{
				blockNodes = resolvedBlockNodes.ToArray();

				return true;
			}

			blockNodes = null;

			return false;
		}

		/// <summary>
		/// Receive the operator string value of a <see cref="StringBuilder"/> instance containing it.
		/// </summary>
		/// <param name="operatorStringBuilder">A <see cref="StringBuilder"/> instance containing the operator string to be fetched.</param>
		/// <param name="operatorString">When this method returns, holds the operator string if this method returns <c>true</c>; otherwise a <c>null</c> reference.</param>
		/// <returns><c>true</c> if the operator string could be retrieved, <c>false</c> otherwise.</returns>
		public bool GetOperatorString(StringBuilder operatorStringBuilder, out string operatorString)
		{
			operatorString = operatorStringBuilder.ToString();

			if (string.IsNullOrEmpty(operatorString) == true)
			{
				operatorString = "\0";	// non-printable character for null operators

				return true;
			}

			return this.expressionDescriptor.IsOperator(operatorString);
		}

		/// <summary>
		/// Create an mathematical expression tree node from a mathematical operator and its argument.
		/// </summary>
		/// <param name="operatorChar">The mathematical operator.</param>
		/// <param name="originalBlockNode">The original mathematical expression node.</param>
		/// <param name="blockNode">When this method returns, holds a mathematical expression tree node created from the specified mathematical operator and its argument, if this method returns <c>true</c>; otherwise <c>null</c>.</param>
		/// <returns>Returns <c>true</c> if the mathematical expression tree node could be created, otherwise <c>false</c>.</returns>
		protected abstract bool CreateNode(string operatorChar, AbstractMathExpressionTreeNode originalBlockNode, out AbstractMathExpressionTreeNode blockNode);

		#endregion
	}
}
