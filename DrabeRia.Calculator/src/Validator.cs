/*
 * Validates formula text by parsing it into a token tree and walking that tree recursively,
 * checking each operator and function name against a dialect. Every node yields a
 * ValidationResult, and each parent folds in its children's results, so an error anywhere in the
 * tree reaches the root. Parse failures are caught and returned as an invalid result rather than
 * thrown.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Calculator {

	/*
     * This class is used for validating input in formula fields.
     * It is used after a successful parsing step to handle semantic
     * validation such as searching for an existing function.
     */
	public class Validator {
		/// <summary>
		/// A null dialect falls back to a new FunctionDialect. A ParserException keeps its message
		/// and token; any other exception becomes "Invalid syntax" with no token, so Position is 0.
		/// </summary>
		public static ValidationResult ValidateFormula(string formula, IDialect dialect = null) {
			try {
				TokenNode rootNode = Executor.GetTokenTreeForFormula(formula);
				return InnerValidate(rootNode, (dialect != null) ? dialect : new FunctionDialect());
			} catch (ParserException parserException) {
				return new ValidationResult(false, parserException.Message, parserException.Token);
			} catch (Exception) {
				return new ValidationResult(false, "Invalid syntax", (F_token)null);
			}
		}

		/// <summary>
		/// Dispatches on the token's Type string. Number, text and range operands are valid leaves.
		/// Any other operand subtype, or an unknown type, falls through to the final "Invalid
		/// syntax".
		/// </summary>
		private static ValidationResult InnerValidate(TokenNode node, IDialect dialect) {
			if (node.Token == null) {
				return new ValidationResult(false, "Null token", (F_token)null);
			}
			if (node.Token.Type == "operand") {
				if (node.Token.Subtype == "number") {
					return new ValidationResult(true, null, null);
				}
				if (node.Token.Subtype == "text") {
					return new ValidationResult(true, null, null);
				}
				if (node.Token.Subtype == "range") {
					return new ValidationResult(true, null, null);
				}
			} else {
				if (node.Token.Type == "operator-infix") {
					ValidationResult validationResult = InnerValidate(node.Left, dialect);
					ValidationResult validationResult2 = InnerValidate(node.Right, dialect);
					// Infix operators are looked up by their symbol text, just like function
					// names, so an operator such as "+" is valid only if the dialect contains it.
					bool flag = dialect.ContainsFunc(node.Token.Value);
					return new ValidationResult(flag, flag ? null : (node.Token.Value + " is not a valid function"), node.Token, new ValidationResult[]
					{
						validationResult,
						validationResult2
					});
				}
				if (node.Token.Type == "operator-prefix") {
					// Prefix operators validate only their Left child, while postfix operators and
					// functions validate only Right.
					ValidationResult validationResult3 = InnerValidate(node.Left, dialect);
					bool flag2 = dialect.ContainsFunc(node.Token.Value);
					return new ValidationResult(flag2, flag2 ? null : (node.Token.Value + " is not a valid function"), node.Token, new ValidationResult[]
					{
						validationResult3
					});
				}
				if (node.Token.Type == "operator-postfix") {
					ValidationResult validationResult4 = InnerValidate(node.Right, dialect);
					bool flag3 = dialect.ContainsFunc(node.Token.Value);
					return new ValidationResult(flag3, flag3 ? null : (node.Token.Value + " is not a valid function"), node.Token, new ValidationResult[]
					{
						validationResult4
					});
				}
				if (node.Token.Type == "function") {
					ValidationResult validationResult5 = InnerValidate(node.Right, dialect);
					bool flag4 = dialect.ContainsFunc(node.Token.Value);
					return new ValidationResult(flag4, flag4 ? null : (node.Token.Value + " is not a valid function"), node.Token, new ValidationResult[]
					{
						validationResult5
					});
				}
				// Argument nodes have no name to check and only merge their two children's
				// results.
				if (node.Token.Type == "argument") {
					ValidationResult validationResult6 = InnerValidate(node.Left, dialect);
					ValidationResult validationResult7 = InnerValidate(node.Right, dialect);
					return new ValidationResult(true, null, node.Token, new ValidationResult[]
					{
						validationResult6,
						validationResult7
					});
				}
				// An unclosed subexpression stops here, and its children are not visited.
				if (node.Token.Type == "subexpression") {
					return new ValidationResult(false, "Expression not closed", node.Token);
				}
			}
			return new ValidationResult(false, "Invalid syntax", node.Token);
		}
	}

	public class ValidationResult {
		public List<ValidationError> Errors { get; set; } = new List<ValidationError>();
		public bool Valid { get; set; }

		public ValidationResult(bool valid) {
			Valid = valid;
		}

		/// <summary>
		/// A null token gives a null Formula and a Position of 0.
		/// </summary>
		public ValidationResult(bool valid, string error, F_token token) {
			Valid = valid;
			if (!string.IsNullOrEmpty(error)) {
				Errors.Add(new ValidationError {
					Error = error,
					Formula = token?.Formula,
					Position = ((token != null) ? token.Position : 0),
					Token = token
				});
			}
		}

		/// <summary>
		/// Starts from the node's own flag and ANDs in each non-null child, appending the child's
		/// errors before this node's own error. For example, own true with children true and false
		/// gives Valid false. The token is dereferenced whenever error is non-empty.
		/// </summary>
		public ValidationResult(bool valid, string error, F_token token, params ValidationResult[] previousResults) {
			Valid = valid;
			foreach (ValidationResult validationResult in previousResults) {
				if (validationResult != null) {
					Valid = (Valid && validationResult.Valid);
					Errors.AddRange(validationResult.Errors);
				}
			}
			if (!string.IsNullOrEmpty(error)) {
				Errors.Add(new ValidationError {
					Error = error,
					Formula = token.Formula,
					Position = token.Position,
					Token = token
				});
			}
		}
	}

	/// <summary>
	/// Holds one message, plus the token it refers to, that token's formula and its position.
	/// </summary>
	public class ValidationError {
		public string Error { get; set; }
		public string Formula { get; set; }
		public int Position { get; set; }
		public F_token Token { get; set; }
	}
}
