/*
 * Tokenize splits the text into operators, names, numbers, quoted text and parentheses, and Parser
 * walks those tokens by recursive descent, computing values as it goes rather than building a
 * tree. Values in flight are bool, Version, string (number tokens and string variables) or Literal
 * (quoted text and unknown names), and Compare picks how two operands are compared from that mix.
 * ToBool is applied wherever a logical operator or the final result needs a boolean, so any
 * non-bool there throws. Every exception ends in Evaluate, which logs it and returns false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Evaluates boolean expressions over named version, string and boolean variables.
/// Grammar: or := and ("||" and)*; and := unary ("&amp;&amp;" unary)*; unary := "!" unary | compare;
/// compare := operand (("==" | "!=" | "&lt;" | "&gt;" | "&lt;=" | "&gt;=") operand)?;
/// operand := "(" or ")" | true | false | number or version (2, 2.1, 1.2.3) | 'text' | "text" |
/// name. A name that is no variable stands for itself as text (App == Ski). Comparisons with a
/// version on either side compare versions; otherwise numbers compare as numbers, and text by
/// equality (case-insensitive) or ordinal order. An expression that does not parse is false.
/// </summary>
public class ExpressionEvaluator
{
	private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Each setter replaces any earlier value of the name, whatever its type; names match ignoring
	/// case, so App and app are one variable.
	/// </summary>
	public void SetVariableVersion(string name, Version value)
	{
		variables[name] = value;
	}

	public void SetVariableString(string name, string value)
	{
		variables[name] = value;
	}

	public void SetVariableBool(string name, bool value)
	{
		variables[name] = value;
	}

	/// <summary>
	/// The value of the expression; blank or malformed expressions are false (and logged).
	/// </summary>
	public bool Evaluate(string expression)
	{
		// Blank input returns false without a log entry.
		if (string.IsNullOrWhiteSpace(expression))
		{
			return false;
		}
		try
		{
			var parser = new Parser(Tokenize(expression), variables);
			object value = parser.ParseOr();
			// Tokens left after a full parse are an error: "a b" parses a, then fails on b.
			if (!parser.AtEnd)
			{
				throw new FormatException("unexpected '" + parser.Current.Text + "'");
			}
			return ToBool(value);
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("ExpressionEvaluator: cannot evaluate '" + expression + "': " + e.Message);
			return false;
		}
	}

	private enum TokenKind
	{
		Operator,
		Name,
		Number,
		Text,
		Open,
		Close,
	}

	private struct Token
	{
		public TokenKind Kind;
		public string Text;
	}

	/// <summary>
	/// A literal that came from text or a bare name (compared as text, never a variable).
	/// </summary>
	private sealed class Literal
	{
		public string Text;
	}

	/// <summary>
	/// Quoted text has no escapes and ends at the next quote of the same kind, so 'it''s' is two
	/// text tokens.
	/// </summary>
	private static List<Token> Tokenize(string s)
	{
		var tokens = new List<Token>();
		int i = 0;
		while (i < s.Length)
		{
			char c = s[i];
			if (char.IsWhiteSpace(c))
			{
				i++;
			}
			else if (c == '(' || c == ')')
			{
				tokens.Add(new Token { Kind = c == '(' ? TokenKind.Open : TokenKind.Close, Text = c.ToString() });
				i++;
			}
			else if (c == '"' || c == '\'')
			{
				int end = s.IndexOf(c, i + 1);
				if (end < 0)
				{
					throw new FormatException("unclosed text");
				}
				tokens.Add(new Token { Kind = TokenKind.Text, Text = s.Substring(i + 1, end - i - 1) });
				i = end + 1;
			}
			else if (char.IsDigit(c))
			{
				int start = i;
				// Dots are kept, so 1.2.3 is one Number token; whether it is a version or a double
				// is decided only in Compare.
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
				{
					i++;
				}
				tokens.Add(new Token { Kind = TokenKind.Number, Text = s.Substring(start, i - start) });
			}
			else if (char.IsLetter(c) || c == '_')
			{
				int start = i;
				// Names may hold digits and dots after the first character, so App.Build2 is a
				// single name.
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.'))
				{
					i++;
				}
				tokens.Add(new Token { Kind = TokenKind.Name, Text = s.Substring(start, i - start) });
			}
			else
			{
				// Two-character operators are tried first so that <= is not read as < followed by
				// =.
				string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
				if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == "<=" || two == ">=")
				{
					tokens.Add(new Token { Kind = TokenKind.Operator, Text = two });
					i += 2;
				}
				else if (c == '!' || c == '<' || c == '>' || c == '=')
				{
					// A single '=' is taken as equality.
					tokens.Add(new Token { Kind = TokenKind.Operator, Text = c == '=' ? "==" : c.ToString() });
					i++;
				}
				else
				{
					// A lone & or | is not an operator and stops tokenizing.
					throw new FormatException("unexpected character '" + c + "'");
				}
			}
		}
		return tokens;
	}

	/// <summary>
	/// The position only moves forward; each method consumes exactly the tokens of its rule.
	/// </summary>
	private sealed class Parser
	{
		private readonly List<Token> tokens;
		private readonly Dictionary<string, object> variables;
		private int position;

		public Parser(List<Token> tokens, Dictionary<string, object> variables)
		{
			this.tokens = tokens;
			this.variables = variables;
		}

		public bool AtEnd { get { return position >= tokens.Count; } }

		public Token Current { get { return tokens[position]; } }

		private bool Accept(TokenKind kind, string text)
		{
			if (!AtEnd && Current.Kind == kind && (text == null || Current.Text == text))
			{
				position++;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both sides are always parsed and converted, so 'true || 5' still fails on 5; the result
		/// is always a bool, which is why a parenthesis can only group booleans: (1.2) == x throws.
		/// </summary>
		public object ParseOr()
		{
			bool value = ToBool(ParseAnd());
			while (Accept(TokenKind.Operator, "||"))
			{
				bool right = ToBool(ParseAnd());
				value = value || right;
			}
			return value;
		}

		/// <summary>
		/// A single operand is returned unconverted; ParseOr converts it.
		/// </summary>
		private object ParseAnd()
		{
			object first = ParseUnary();
			if (AtEnd || Current.Text != "&&")
			{
				return first;
			}
			bool value = ToBool(first);
			while (Accept(TokenKind.Operator, "&&"))
			{
				bool right = ToBool(ParseUnary());
				value = value && right;
			}
			return value;
		}

		private object ParseUnary()
		{
			// Recursion allows repeated negation: !!x is x.
			if (Accept(TokenKind.Operator, "!"))
			{
				return !ToBool(ParseUnary());
			}
			return ParseCompare();
		}

		private object ParseCompare()
		{
			object left = ParseOperand();
			// Only one comparison is read, so a < b < c leaves '< c' unparsed and Evaluate rejects
			// it.
			if (AtEnd || Current.Kind != TokenKind.Operator)
			{
				return left;
			}
			string op = Current.Text;
			if (op != "==" && op != "!=" && op != "<" && op != ">" && op != "<=" && op != ">=")
			{
				return left;
			}
			position++;
			object right = ParseOperand();
			return Compare(left, op, right);
		}

		private object ParseOperand()
		{
			if (AtEnd)
			{
				throw new FormatException("expression ends early");
			}
			Token token = Current;
			position++;
			switch (token.Kind)
			{
				case TokenKind.Open:
					{
						object value = ParseOr();
						if (!Accept(TokenKind.Close, null))
						{
							throw new FormatException("missing ')'");
						}
						return value;
					}
				case TokenKind.Text:
					return new Literal { Text = token.Text };
				case TokenKind.Number:
					// The number stays as its text; Compare decides whether it is a version, a
					// double or text.
					return token.Text;
				case TokenKind.Name:
					{
						object value;
						// Variables are looked up before true and false, so a variable named true
						// hides the keyword.
						if (variables.TryGetValue(token.Text, out value))
						{
							return value;
						}
						if (string.Equals(token.Text, "true", StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
						if (string.Equals(token.Text, "false", StringComparison.OrdinalIgnoreCase))
						{
							return false;
						}
						return new Literal { Text = token.Text };
					}
				default:
					throw new FormatException("unexpected '" + token.Text + "'");
			}
		}
	}

	/// <summary>
	/// Compares two operands; numbers are kept as their text until the other side decides.
	/// </summary>
	private static bool Compare(object left, string op, object right)
	{
		int order;
		// One Version side makes both sides versions: Ver >= 2 turns 2 into 2.0, and a Literal
		// such as Ski throws.
		if (left is Version || right is Version)
		{
			order = CompareVersions(ToVersion(left), ToVersion(right));
		}
		else if (left is bool || right is bool)
		{
			// The other side must also be a bool, so Flag == 'yes' throws.
			if (op != "==" && op != "!=")
			{
				throw new FormatException("booleans only compare with == and !=");
			}
			order = ToBool(left) == ToBool(right) ? 0 : 1;
		}
		else
		{
			double a, b;
			string textA = Text(left), textB = Text(right);
			// Only strings parse as numbers, never Literals: 2 == 2.0 is true numerically, but '2'
			// == 2.0 compares the texts 2 and 2.0 and is false.
			if (left is string && right is string && double.TryParse(textA, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
				&& double.TryParse(textB, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
			{
				order = a.CompareTo(b);
			}
			else if (op == "==" || op == "!=")
			{
				order = string.Equals(textA, textB, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
			}
			else
			{
				// Ordinal order compares character codes, so '10' < 9 is true because '1' sorts
				// before '9'.
				order = string.CompareOrdinal(textA, textB);
			}
		}
		switch (op)
		{
			case "==": return order == 0;
			case "!=": return order != 0;
			case "<": return order < 0;
			case ">": return order > 0;
			case "<=": return order <= 0;
			default: return order >= 0;
		}
	}

	/// <summary>
	/// Numbers of the expression and string variables are strings; quoted text and bare names are
	/// Literals.
	/// </summary>
	private static string Text(object value)
	{
		var literal = value as Literal;
		return literal != null ? literal.Text : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Missing parts count as 0, so 2.1 equals 2.1.0.
	/// </summary>
	private static int CompareVersions(Version a, Version b)
	{
		// Absent Build and Revision are -1 in Version; lifting them to 0 makes 2.1 (build -1)
		// equal 2.1.0 (build 0).
		int[] x = { a.Major, a.Minor, Math.Max(0, a.Build), Math.Max(0, a.Revision) };
		int[] y = { b.Major, b.Minor, Math.Max(0, b.Build), Math.Max(0, b.Revision) };
		for (int i = 0; i < x.Length; i++)
		{
			if (x[i] != y[i])
			{
				return x[i].CompareTo(y[i]);
			}
		}
		return 0;
	}

	private static Version ToVersion(object value)
	{
		var version = value as Version;
		if (version != null)
		{
			return version;
		}
		string text = Text(value);
		// Version.TryParse needs at least two parts, so a bare 2 becomes 2.0.
		if (text != null && text.IndexOf('.') < 0)
		{
			text += ".0";
		}
		Version parsed;
		if (!Version.TryParse(text, out parsed))
		{
			throw new FormatException("'" + text + "' is not a version");
		}
		return parsed;
	}

	private static bool ToBool(object value)
	{
		if (value is bool)
		{
			return (bool)value;
		}
		// Versions, strings and Literals are never truthy; only a real bool passes.
		throw new FormatException("'" + Text(value) + "' is not true or false");
	}
}
