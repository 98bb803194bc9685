// Stand-in for the Ixtarex arithmetic expression evaluator (engine library absent): + - * / ( ) numbers and named values.
using System;
using System.Globalization;

namespace Ixtarex.Engine
{
	public static class MathExpression
	{
		public delegate bool ValueResolver(string name, out float value);

		public static bool ParseAndEvaluate(string expression, ValueResolver resolver, out float value)
		{
			value = 0f;
			if (string.IsNullOrWhiteSpace(expression))
				return false;
			var parser = new Parser(expression, resolver);
			if (!parser.TryExpression(out double result) || !parser.AtEnd)
				return false;
			value = (float)result;
			return true;
		}

		sealed class Parser
		{
			readonly string text;
			readonly ValueResolver resolver;
			int pos;

			public Parser(string text, ValueResolver resolver) { this.text = text; this.resolver = resolver; }

			public bool AtEnd { get { SkipSpaces(); return pos >= text.Length; } }

			void SkipSpaces() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

			bool Accept(char c)
			{
				SkipSpaces();
				if (pos < text.Length && text[pos] == c) { pos++; return true; }
				return false;
			}

			public bool TryExpression(out double result)
			{
				if (!TryTerm(out result)) return false;
				while (true)
				{
					if (Accept('+')) { if (!TryTerm(out var r)) return false; result += r; }
					else if (Accept('-')) { if (!TryTerm(out var r)) return false; result -= r; }
					else return true;
				}
			}

			bool TryTerm(out double result)
			{
				if (!TryFactor(out result)) return false;
				while (true)
				{
					if (Accept('*')) { if (!TryFactor(out var r)) return false; result *= r; }
					else if (Accept('/')) { if (!TryFactor(out var r)) return false; result /= r; }
					else return true;
				}
			}

			bool TryFactor(out double result)
			{
				result = 0;
				if (Accept('-')) { if (!TryFactor(out result)) return false; result = -result; return true; }
				if (Accept('+')) return TryFactor(out result);
				if (Accept('('))
					return TryExpression(out result) && Accept(')');
				SkipSpaces();
				int start = pos;
				if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
				{
					while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
					return double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
				}
				while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
				if (pos == start || resolver == null || !resolver(text.Substring(start, pos - start), out float named))
					return false;
				result = named;
				return true;
			}
		}
	}
}
