/*
 * Turns a regular-expression pattern string into an IExpression tree built with Expression factory
 * methods, by recursive descent over a single forward-only cursor. Parse calls Expr, which splits
 * on '|' and joins pieces into sequences. Concat collects runs of letters, digits and escapes,
 * while Repetition and CheckCount wrap atoms in star, optional, plus, count, range or minimum
 * nodes. Atom handles groups, bracket classes and escapes, with Chr and Range reading single
 * symbols and class members. Peek, PeekNext and Pop share the cursor and return '\0' past the end;
 * the cursor is never reset, so an instance parses its pattern once.
 */
using System;
using System.Linq;

namespace Zalbefen.Module.View.Controls.RegularExpressions
{
    internal sealed class RegexParser
    {
        /// <summary>
        /// The pattern text, read only through Peek, PeekNext and Pop.
        /// </summary>
        private readonly string data;
        /// <summary>
        /// Index of the next unread character; it only moves forward, and Pop keeps it from passing
        /// data.Length.
        /// </summary>
        private int next;

        public RegexParser(string data)
        {
            this.data = data;
        }

        /// <summary>
        /// Parses the whole pattern. A ')' left at the top level closes no group.
        /// </summary>
        public IExpression Parse()
        {
            // Expr only returns once it sees the end or a ')' it does not own, so anything left at
            // this point is such a ')'.
            var e = Expr();
            if (Peek() != 0)
            {
                throw new InvalidOperationException("Unexpected ')'.");
            }

            return e;
        }

        /// <summary>
        /// Alternation nests to the right, so "a|b|c" becomes Alternation(a, Alternation(b, c)).
        /// When Concat stops at a character other than '|', ')' or the end, the piece so far gets
        /// any quantifier from CheckCount and is sequenced with the rest. For example, "a.b"
        /// becomes Sequence(a, Sequence(AnyChar, b)).
        /// </summary>
        public IExpression Expr()
        {
            var left = Concat();

            if (Peek() == '|')
            {
                Pop();
                var right = Expr();
                return Expression.Alternation(left, right);
            }
            else if (Peek() == 0 || Peek() == ')')
            {
                return left;
            }
            else
            {
                return Expression.Sequence(CheckCount(left), Expr());
            }
        }

        private IExpression Atom()
        {
            var n = Peek();

            switch (n)
            {
                // The inner Expr stops at ')' or at the end, so for an unclosed group such as
                // "(ab" the Pop below yields '\0' and throws. A group adds no node of its own; the
                // inner expression is returned as is.
                case '(':
                    {
                        Pop();
                        var e = Expr();
                        var cp = Pop();

                        if (cp != ')')
                        {
                            throw new InvalidOperationException("Expected ')'.");
                        }

                        return e;
                    }
                case '[':
                    {
                        Pop();
                        // Range stops at ']' without consuming it; the Pop below takes it.
                        var e = Range();
                        var cb = Pop();

                        if (cb != ']')
                        {
                            throw new InvalidOperationException("Expected ']'.");
                        }

                        return e;
                    }
                case '\\':
                    Pop();

                    // This is the escaped character; if the pattern ends right after the backslash
                    // it is '\0', which falls to the default throw.
                    n = Pop();

                    switch (n)
                    {
                        case 'A':
                        case 'd':
                        case 'l':
                        case 's':
                        case 'L':
                        case 'u':
                        case 'w':
                            // Class-like escapes keep the backslash as a two-character string
                            // symbol, e.g. "\d". The escapes below become just the bare character.
                            return CheckCount(Expression.Symbol("\\" + n));
                        case '$':
                        case '(':
                        case ')':
                        case '*':
                        case '+':
                        case '.':
                        case '?':
                        case '[':
                        case '\\':
                        case '^':
                        case '{':
                        case '|':
                        case '}':
                            return CheckCount(Expression.Symbol(n));
                        default:
                            throw new InvalidOperationException("Unknown escaped constant '" + n + "'.");
                    }
                default:
                    // A plain character gets its quantifier here at once.
                    return CheckCount(Chr());
            }
        }

        /// <summary>
        /// Applies at most one quantifier. When none follows, it returns expr unchanged and
        /// consumes nothing.
        /// </summary>
        private IExpression CheckCount(IExpression expr)
        {
            switch (Peek())
            {
                case '*':
                    Pop();
                    return Expression.Star(expr);
                case '?':
                    Pop();
                    return Expression.Optional(expr);
                case '+':
                    Pop();
                    return Expression.Plus(expr);
                case '{':
                    {
                        Pop();

                        // "{3}" gives m = 0, n = 3 and becomes Count(3). "{2,5}" becomes Range(2,
                        // 5). In "{2,}" the upper bound stays 0, so it becomes Minimum(2). A zero
                        // lower bound makes "{0,5}" an optional Range(1, 5) and "{0,}" a star.
                        int m = 0, n = 0;
                        var hasComma = false;
                        // Digits before the first ',' or '}' go into n. An empty "{}" leaves n at
                        // 0 and yields Count(expr, 0).
                        while (!(Peek() == ',' || Peek() == '}' || Peek() == 0))
                        {
                            var d = Pop();
                            if (!char.IsDigit(d))
                            {
                                throw new InvalidOperationException("Expected digit, got '" + d + "'.");
                            }

                            // Digits build up left to right: "12" gives 1, then 12.
                            n = (n * 10) + (d - '0');
                        }

                        if (Peek() == 0)
                        {
                            throw new InvalidOperationException("Expected ',' or '}'.");
                        }

                        if (Peek() == ',')
                        {
                            hasComma = true;
                            // The first number becomes the lower bound and n restarts for the
                            // upper one. "{,3}" keeps m at 0 and so takes the zero-lower-bound
                            // path.
                            m = n;
                            n = 0;
                            Pop();

                            while (Peek() != '}' && Peek() != 0)
                            {
                                var d = Pop();
                                if (!char.IsDigit(d))
                                {
                                    throw new InvalidOperationException("Expected digit, got '" + d + "'.");
                                }

                                n = (n * 10) + (d - '0');
                            }
                        }

                        if (Peek() == 0)
                        {
                            throw new InvalidOperationException("Expected '}'.");
                        }

                        Pop();

                        if (!hasComma)
                        {
                            return Expression.Count(expr, n);
                        }

                        if (m == 0)
                        {
                            return n != 0 ? Expression.Optional(Expression.Range(expr, 1, n)) : Expression.Star(expr);
                        }

                        if (n != 0)
                        {
                            return Expression.Range(expr, m, n);
                        }

                        return Expression.Minimum(expr, m);
                    }
                default:
                    return expr;
            }
        }

        /// <summary>
        /// '.' becomes Regex.AnyChar. A ')' is left unconsumed and yields Empty, so in "()" the
        /// group body is Empty and Atom takes the ')'. Other reserved characters, such as a leading
        /// '*' or a stray ']', throw.
        /// </summary>
        private IExpression Chr()
        {
            var n = Peek();

            if (n == '.')
            {
                Pop();
                return Expression.Symbol(Regex.AnyChar);
            }

            if (!n.In('\\', '?', '(', ')', '+', '*', '[', ']', '{', '}'))
            {
                return Expression.Symbol(Pop());
            }

            if (n == ')')
            {
                return Expression.Empty;
            }

            throw new InvalidOperationException("Expected symbol.");
        }

        /// <summary>
        /// Recurses while the next character is a letter or digit, so "abc" becomes Sequence(a,
        /// Sequence(b, c)). Any other character ends the run and leaves it to Expr. One escape
        /// directly after the first repetition is appended here together with its quantifier.
        /// </summary>
        private IExpression Concat()
        {
            var left = Repetition();
            var n = Peek();

            if (n == '\\')
            {
                Pop();
                n = Pop();

                switch (n)
                {
                    case 'A':
                    case 'd':
                    case 'l':
                    case 's':
                    case 'L':
                    case 'u':
                    case 'w':
                        left = Expression.Sequence(left, CheckCount(Expression.Symbol("\\" + n)));
                        break;
                    case '$':
                    case '(':
                    case ')':
                    case '*':
                    case '+':
                    case '.':
                    case '?':
                    case '[':
                    case '\\':
                    case '^':
                    case '{':
                    case '|':
                    case '}':
                        left = Expression.Sequence(left, CheckCount(Expression.Symbol(n)));
                        break;
                    default:
                        throw new InvalidOperationException("Unknown escaped constant '" + n + "'.");
                }

                // Read again so that a letter or digit after the escape continues the run.
                n = Peek();
            }

            return char.IsLetterOrDigit(n) ? Expression.Sequence(left, CheckCount(Concat())) : left;
        }

        /// <summary>
        /// At or past the end this returns '\0' and does not move the cursor.
        /// </summary>
        private char Peek()
        {
            if (next >= data.Length)
            {
                return '\0';
            }

            return data[next];
        }

        /// <summary>
        /// Returns the character after the current one, or '\0' when the current one is the last or
        /// the end is reached.
        /// </summary>
        private char PeekNext()
        {
            if (next >= data.Length - 1)
            {
                return '\0';
            }

            return data[next + 1];
        }

        /// <summary>
        /// At the end this returns '\0' and leaves next unchanged, so repeated Pops there do no
        /// harm.
        /// </summary>
        private char Pop()
        {
            var n = Peek();

            if (next < data.Length)
            {
                next++;
            }

            return n;
        }

        /// <summary>
        /// Members chain into a left-nested Alternation: "[abc]" gives Alternation(Alternation(a,
        /// b), c).
        /// </summary>
        private IExpression Range()
        {
            var negated = Peek() == '^';
            if (negated)
            {
                Pop();
                throw new InvalidOperationException("Negated classes are not supported yet.");
            }

            IExpression left = null;

            while (Peek() != ']' && Peek() != 0)
            {
                IExpression right;
                // A '-' just before the closing ']' is a literal, not a range.
                if (PeekNext() == '-' && next + 2 < data.Length && data[next + 2] != ']')
                {
                    // C# evaluates arguments left to right. Pop returns the start character and
                    // moves onto '-', then PeekNext reads the end character, so "a-z" gives
                    // Range('a', 'z'). The two Pops below consume '-' and 'z'.
                    right = Expression.Range(Pop(), PeekNext());
                    Pop();
                    Pop();
                }
                else
                {
                    right = Expression.Symbol(Pop());
                }

                left = left == null ? right : Expression.Alternation(left, right);
            }

            return left;
        }

        /// <summary>
        /// Atom has already quantified plain symbols and escapes, so this mainly applies to groups
        /// and classes, as in "(ab)*". After a symbol it adds a second layer: "a*?" becomes
        /// Optional(Star(a)). Braces are not handled here.
        /// </summary>
        private IExpression Repetition()
        {
            var left = Atom();

            switch (Peek())
            {
                case '*':
                    Pop();
                    return Expression.Star(left);
                case '?':
                    Pop();
                    return Expression.Optional(left);
                case '+':
                    Pop();
                    return Expression.Plus(left);
                default:
                    return left;
            }
        }
    }
}
