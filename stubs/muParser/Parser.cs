// Stand-in for the muParser .NET wrapper's Parser class (outside math-expression library that can't be had).
// Own code written from 016's callers: SetExpr(string) then Eval() on expressions whose entry references are
// already replaced by numbers. Evaluates numbers, + - * / ^, unary -/+, < > <= >= == !=, && ||, ?: and the
// functions min/max/avg/sum (any count of arguments), sqrt, abs, ln, log, log10, log2, exp, sin, cos, tan, sign, rint,
// and the constants _pi, _e. Faults throw muParser.ParserException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace muParser
{
    public class Parser
    {
        public enum EBaseType
        {
            tpDOUBLE
        }

        private string m_expr = string.Empty;

        private int m_pos;

        /// <summary>
        /// The base type is ignored here and the enum names only tpDOUBLE, so evaluation is always
        /// in double; the muParser wrapper's base type also offers integer evaluation.
        /// </summary>
        public Parser(EBaseType baseType)
        {
        }

        public void SetExpr(string expr)
        {
            m_expr = expr ?? string.Empty;
        }

        public double Eval()
        {
            m_pos = 0;
            if (m_expr.Trim().Length == 0)
                Error("Unexpected end of expression");
            double v = Ternary();
            SkipSpaces();
            if (m_pos < m_expr.Length)
                Error("Unexpected token");
            return v;
        }

        private void Error(string msg)
        {
            string tok = m_pos < m_expr.Length ? m_expr.Substring(m_pos, 1) : string.Empty;
            throw new ParserException(m_expr, msg, m_pos, tok);
        }

        private void SkipSpaces()
        {
            while (m_pos < m_expr.Length && char.IsWhiteSpace(m_expr[m_pos]))
                m_pos++;
        }

        private bool Take(string op)
        {
            SkipSpaces();
            if (string.CompareOrdinal(m_expr, m_pos, op, 0, op.Length) != 0)
                return false;
            m_pos += op.Length;
            return true;
        }

        private double Ternary()
        {
            double cond = Or();
            if (!Take("?"))
                return cond;
            double a = Ternary();
            if (!Take(":"))
                Error("Missing ':' of '?'");
            double b = Ternary();
            return cond != 0 ? a : b;
        }

        private double Or()
        {
            double v = And();
            while (Take("||"))
            {
                double r = And();
                v = (v != 0 || r != 0) ? 1 : 0;
            }
            return v;
        }

        private double And()
        {
            double v = Compare();
            while (Take("&&"))
            {
                double r = Compare();
                v = (v != 0 && r != 0) ? 1 : 0;
            }
            return v;
        }

        private double Compare()
        {
            double v = Sum();
            while (true)
            {
                if (Take("<=")) v = v <= Sum() ? 1 : 0;
                else if (Take(">=")) v = v >= Sum() ? 1 : 0;
                else if (Take("==")) v = v == Sum() ? 1 : 0;
                else if (Take("!=")) v = v != Sum() ? 1 : 0;
                else if (Take("<")) v = v < Sum() ? 1 : 0;
                else if (Take(">")) v = v > Sum() ? 1 : 0;
                else return v;
            }
        }

        private double Sum()
        {
            double v = Product();
            while (true)
            {
                if (Take("+")) v += Product();
                else if (Take("-")) v -= Product();
                else return v;
            }
        }

        private double Product()
        {
            double v = Unary();
            while (true)
            {
                if (Take("*")) v *= Unary();
                else if (Take("/")) v /= Unary();
                else return v;
            }
        }

        private double Unary()
        {
            if (Take("-")) return -Unary();
            if (Take("+")) return Unary();
            return Power();
        }

        private double Power()
        {
            double b = Primary();
            if (Take("^"))
                return Math.Pow(b, Unary());
            return b;
        }

        private double Primary()
        {
            SkipSpaces();
            if (m_pos >= m_expr.Length)
                Error("Unexpected end of expression");
            char c = m_expr[m_pos];
            if (Take("("))
            {
                double v = Ternary();
                if (!Take(")"))
                    Error("Missing parenthesis");
                return v;
            }
            if (char.IsDigit(c) || c == '.')
            {
                int start = m_pos;
                while (m_pos < m_expr.Length && (char.IsDigit(m_expr[m_pos]) || m_expr[m_pos] == '.'))
                    m_pos++;
                if (m_pos < m_expr.Length && (m_expr[m_pos] == 'e' || m_expr[m_pos] == 'E'))
                {
                    int save = m_pos++;
                    if (m_pos < m_expr.Length && (m_expr[m_pos] == '+' || m_expr[m_pos] == '-'))
                        m_pos++;
                    if (m_pos < m_expr.Length && char.IsDigit(m_expr[m_pos]))
                        while (m_pos < m_expr.Length && char.IsDigit(m_expr[m_pos]))
                            m_pos++;
                    else
                        m_pos = save;
                }
                double num;
                if (!double.TryParse(m_expr.Substring(start, m_pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                {
                    m_pos = start;
                    Error("Unexpected value");
                }
                return num;
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = m_pos;
                while (m_pos < m_expr.Length && (char.IsLetterOrDigit(m_expr[m_pos]) || m_expr[m_pos] == '_'))
                    m_pos++;
                string name = m_expr.Substring(start, m_pos - start);
                if (name == "_pi") return Math.PI;
                if (name == "_e") return Math.E;
                if (!Take("("))
                {
                    m_pos = start;
                    Error("Unexpected token \"" + name + "\" found");
                }
                List<double> args = new List<double>();
                if (!Take(")"))
                {
                    do { args.Add(Ternary()); } while (Take(","));
                    if (!Take(")"))
                        Error("Missing parenthesis");
                }
                return Call(name, args, start);
            }
            Error("Unexpected token");
            return 0;
        }

        private double Call(string name, List<double> args, int pos)
        {
            bool multi = name == "min" || name == "max" || name == "avg" || name == "sum";
            if (multi ? args.Count == 0 : args.Count != 1)
            {
                m_pos = pos;
                Error("Wrong number of function arguments for \"" + name + "\"");
            }
            double x = args[0];
            switch (name)
            {
                case "min": return args.Min();
                case "max": return args.Max();
                case "avg": return args.Average();
                case "sum": return args.Sum();
                case "sqrt": return Math.Sqrt(x);
                case "abs": return Math.Abs(x);
                case "ln": return Math.Log(x);
                case "log": return Math.Log10(x);
                case "log10": return Math.Log10(x);
                case "log2": return Math.Log(x, 2);
                case "exp": return Math.Exp(x);
                case "sin": return Math.Sin(x);
                case "cos": return Math.Cos(x);
                case "tan": return Math.Tan(x);
                case "sign": return Math.Sign(x);
                case "rint": return Math.Round(x, MidpointRounding.AwayFromZero);
            }
            m_pos = pos;
            Error("Unexpected function \"" + name + "\"");
            return 0;
        }
    }
}
