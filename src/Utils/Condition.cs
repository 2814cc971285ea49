/*
 * Evaluates a condition string against one value, where each identifier is true only if it equals
 * that value exactly. Tokenize splits the text into tokens closed by an EOF token, and
 * BuildConditionNode reads them from one shared queue into a tree of nodes, calling itself for
 * each bracket group so the inner call consumes tokens up to the matching ')'. IsConditionGood
 * chains the two and evaluates the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Launcher.Utils;

/// <summary>
/// 조건식 해석기
////(MS) AND(+) OR(,) NOT(!)
/// </summary>
public static class Condition {
	private enum TokenType {
		EOF = 0, // END_OF_FILE
		LeftBracket,
		RightBracket,
		Plus,
		Comma,
		Exclamation,
		Identifier
	}

	/// <summary>
	/// Holds an identifier's text or one operator or bracket; the parameterless form is the EOF
	/// marker.
	/// </summary>
	private class Token {
		public readonly TokenType TokenType = TokenType.EOF;
		public readonly string TokenString = string.Empty;

		public Token() { }
		public Token(TokenType tokenType, string tokenString = "") {
			this.TokenType = tokenType;
			this.TokenString = tokenString;
		}
		public Token(TokenType tokenType, char tokenChar) {
			this.TokenType = tokenType;
			this.TokenString = tokenChar.ToString();
		}
		/// <summary>
		/// Clears the builder after copying it, so Tokenize can reuse it for the next identifier.
		/// </summary>
		public Token(StringBuilder builder) {
			this.TokenType = TokenType.Identifier;
			this.TokenString = builder.ToString();
			builder.Clear();
		}
	}

	private class ConditionNode {
		public virtual bool Eval(string compareValue) => false;
	}

	private class AndConditionNode : ConditionNode {
		public readonly ConditionNode Left;
		public readonly ConditionNode Right;

		public AndConditionNode(ConditionNode left, ConditionNode right) {
			this.Left = left;
			this.Right = right;
		}

		public override bool Eval(string compareValue) => Left.Eval(compareValue) && Right.Eval(compareValue);
	}

	private class OrConditionNode : ConditionNode {
		public readonly ConditionNode Left;
		public readonly ConditionNode Right;

		public OrConditionNode(ConditionNode left, ConditionNode right) {
			this.Left = left;
			this.Right = right;
		}

		public override bool Eval(string compareValue) => Left.Eval(compareValue) || Right.Eval(compareValue);
	}

	private class NotConditionNode : ConditionNode {
		public readonly ConditionNode Unary;

		public NotConditionNode(ConditionNode unary) {
			this.Unary = unary;
		}

		public override bool Eval(string compareValue) => !Unary.Eval(compareValue);
	}

	private class ConstantConditionNode : ConditionNode {
		public readonly string Constant;

		public ConstantConditionNode(string constant) {
			this.Constant = constant;
		}

		/// <summary>
		/// Ordinal, case-sensitive comparison; a null compareValue throws NullReferenceException.
		/// </summary>
		public override bool Eval(string compareValue) => compareValue.Equals(Constant);
	}

	public static bool IsConditionGood(string condition, string compareValue) {
		// For example, "A,B" against "B" is true, and "!A" against "B" is true. An empty condition
		// leaves no operand, and the final Pop throws InvalidOperationException.
		return BuildConditionNode(new(Tokenize(condition))).Eval(compareValue);
	}

	private static IEnumerable<Token> Tokenize(string text) {
		using(var stringReader = new StringReader(text)) {
			var stringBuilder = new StringBuilder();

			while(stringReader.Peek() != -1) {
				var current = (char)stringReader.Read();

				// Spaces are dropped without ending an identifier, so "a b" reads as the single
				// identifier "ab".
				if(current == ' ')
					continue;

				// Each operator or bracket first flushes any identifier text before it, so "a+b"
				// yields a, +, b, EOF.
				if(current == '(') {
					if(stringBuilder.Length > 0)
						yield return new Token(stringBuilder);
					yield return new Token(TokenType.LeftBracket, '(');
				} else if(current == ')') {
					if(stringBuilder.Length > 0)
						yield return new Token(stringBuilder);
					yield return new Token(TokenType.RightBracket, ')');
				} else if(current == '+') {
					if(stringBuilder.Length > 0)
						yield return new Token(stringBuilder);
					yield return new Token(TokenType.Plus, '+');
				} else if(current == ',') {
					if(stringBuilder.Length > 0)
						yield return new Token(stringBuilder);
					yield return new Token(TokenType.Comma, ',');
				} else if(current == '!') {
					if(stringBuilder.Length > 0)
						yield return new Token(stringBuilder);
					yield return new Token(TokenType.Exclamation, '!');
				} else
					stringBuilder.Append(current);
			}

			if(stringBuilder.Length > 0)
				yield return new Token(stringBuilder);

			// The EOF token also stops a nested call inside an unclosed bracket group.
			yield return new Token();
		}
	}

	/// <summary>
	/// There is no precedence between + and ,: each operand takes the operators pending before it,
	/// folding from left to right. Tracing "a,b+c": a is pushed, ',' waits, b turns it into
	/// Or(a,b), '+' waits, and c gives And(Or(a,b),c).
	/// </summary>
	private static ConditionNode BuildConditionNode(Queue<Token> tokens) {
		Stack<Token> operators = new();
		Stack<ConditionNode> operands = new();

		while(tokens.TryDequeue(out Token token) && token.TokenType != TokenType.EOF) {
			// A bracket group is an operand like an identifier, so the operators before it are
			// applied as soon as it is read.
			if(token.TokenType is TokenType.Identifier or TokenType.LeftBracket) {
				ConditionNode node = token.TokenType == TokenType.Identifier ? new ConstantConditionNode(token.TokenString) : BuildConditionNode(tokens);

				// 만약 아직 대기 중인 연산자가 없다면 현재 피연산자는 후피연산자로 고려합니다.
				// Pending ! signs are applied first, then the + or , before them.
				while(operators.TryPop(out Token operatorToken)) {
					// 만약 연산자가 괄호가 아닌 경우, 해당 연산자에 맞는 node를 생성합니다.
					switch(operatorToken.TokenType) {
					case TokenType.Plus or TokenType.Comma:
						if(!operands.TryPop(out ConditionNode operandNode))
							throw new ArgumentException("Operator AND or OR has not operand.");
						if(operatorToken.TokenType == TokenType.Plus)
							node = new AndConditionNode(operandNode, node);
						else if(operatorToken.TokenType == TokenType.Comma)
							node = new OrConditionNode(operandNode, node);
						break;
					case TokenType.Exclamation:
						// ! binds only to this operand, so "!a+b" gives (NOT a) AND b.
						node = new NotConditionNode(node);
						break;
					}
				}

				operands.Push(node);
			} else {
				// Returns the group to the caller; at the top level a ')' ends parsing and later
				// tokens are not read.
				if(token.TokenType == TokenType.RightBracket)
					break;

				switch(token.TokenType) {
				case TokenType.Plus or TokenType.Comma or TokenType.Exclamation:
					operators.Push(token);
					break;
				}
			}
		}

		// Only trailing operators are still pending here, applied from the last one pushed. A
		// trailing binary operator, as in "a+", finds only one operand, and Pop throws
		// InvalidOperationException.
		while(operators.Count > 0) {
			var operandNode = operands.Pop();
			var operatorToken = operators.Pop();

			if(operatorToken.TokenType == TokenType.Plus) {
				operands.Push(new AndConditionNode(operands.Pop(), operandNode));
			} else if(operatorToken.TokenType == TokenType.Comma) {
				operands.Push(new OrConditionNode(operands.Pop(), operandNode));
			} else if(operatorToken.TokenType == TokenType.Exclamation) {
				operands.Push(new NotConditionNode(operandNode));
			}
		}

		// Returns the last operand pushed; with operands not joined by an operator, as in "a(b)",
		// earlier ones are dropped, and an empty group "()" throws here.
		return operands.Pop();
	}
}
