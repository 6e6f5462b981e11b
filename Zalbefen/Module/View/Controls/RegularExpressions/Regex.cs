/*
 * Compiles a pattern string into a deterministic automaton and uses it to judge text typed so far
 * as invalid, a partial match, a match that could still grow, or a complete match. The constructor
 * parses the pattern into an IExpression tree, whose Make calls build a nondeterministic automaton
 * with epsilon edges. Subset construction turns that automaton into sets of states, which are
 * renamed to integer ids that index the transitions array. BuildCache then precomputes, for each
 * state, the literal text that can be filled in automatically and a display mask, working
 * backwards from the accepting states level by level. Character classes are reserved char values
 * stored as ordinary transition keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalbefen.Module.View.Controls.RegularExpressions
{
    internal sealed class Regex
    {
        /// <summary>
        /// Parsed pattern tree; after construction it is read only by ToString.
        /// </summary>
        private readonly IExpression expression;
        private readonly char mask;
        /// <summary>
        /// Indexed by state id; each dictionary maps a literal char or one of the class markers
        /// below to the next state id. An accepting state with an empty dictionary ends every
        /// match.
        /// </summary>
        private readonly IDictionary<char, int>[] transitions;
        /// <summary>
        /// Ids of DFA states whose NFA state set contains the NFA exit state.
        /// </summary>
        private readonly Set<int> acceptStates;
        private readonly int startState;
        /// <summary>
        /// Level 0 holds the accepting states, and each later level holds predecessors of the
        /// previous level that had no level yet. Masks are computed in level order, so the
        /// successor masks a state needs are ready before it.
        /// </summary>
        private readonly List<Set<int>> stateLevels = new List<Set<int>>();
        /// <summary>
        /// masks[s] is the text shown for the input still expected after reaching state s; it is
        /// empty for accepting states.
        /// </summary>
        private readonly string[] masks;
        /// <summary>
        /// autoCompletes[s] is the run of literal characters forced after state s, and
        /// autoCompletesNext[s] is the state reached once they are typed.
        /// </summary>
        private readonly string[] autoCompletes;
        private readonly int[] autoCompletesNext;

        /** Matches any one character */
        public const char AnyChar = '\xFFFF'; // Meta=\uFFFF
        /** Matches a digit {@code 0..9} */
        public const char DigitChar = '\xFFFE'; // Meta=\uFFFE
        /** Matches a word character [A-Za-z0-9_] */
        public const char WordChar = '\xFFFD'; // Meta=\uFFFD
        /** Matches a letter character [A-Z] */
        public const char LetterCharUpperCase = '\xFFFC'; // Meta=\uFFFC
        /** Matches a letter character [a-z] */
        public const char LetterCharLowerCase = '\xFFFB'; // Meta=\uFFFB
        /** Matches a letter character [a-zA-Z] */
        public const char LetterChar = '\xFFFA'; // Meta=\uFFFA
        /** Matches a alphanumeric character [a-zA-Z0-9] */
        public const char AlphaNumericChar = '\xFFF9'; // Meta=\uFFF9
        /** Matches the mask char */
        public const char MaskChar = '\u25CF';

        /// <summary>
        /// Uses MaskChar as the placeholder drawn in masks for positions that are not a fixed
        /// literal.
        /// </summary>
        public Regex(string expression)
            : this(expression, MaskChar)
        {
        }

        public Regex(string expression, char mask)
        {
            // An empty pattern is rejected with the same exception as null.
            if (string.IsNullOrEmpty(expression))
                throw new ArgumentNullException("expression");

            expression = expression.Replace("0-9", "\\d").Replace("a-zA-Z", "\\L").Replace("A-Za-z", "\\L").Replace("a-z", "\\l").Replace("A-Z", "\\u");
            // A lone bracketed class loses its brackets, letters plus digits become \A, and one
            // letter case plus digits becomes an alternation, because no single marker covers that
            // pair.
            expression = expression.Replace("[\\d]", "\\d").Replace("[\\L]", "\\L").Replace("[\\d\\L]", "\\A").Replace("[\\L\\d]", "\\A")
                .Replace("[\\d\\u]", "(\\d|\\u)").Replace("[\\u\\d]", "(\\d|\\u)").Replace("[\\d\\l]", "(\\d|\\l)").Replace("[\\l\\d]", "(\\d|\\l)");
            this.expression = new RegexParser(expression).Parse();
            this.mask = mask;

            // Each Make call draws fresh ids from the NameSource, so every NFA state gets its own
            // id.
            var nfa = this.expression.Make(new NameSource());
            // Keys are sets of NFA states; each maps an input key to the epsilon-closed target
            // set.
            var transitions = CompositeDfaTrans(nfa.StartState, nfa.Transitions);
            var states = transitions.Keys;
            // Uses the same closure that CompositeDfaTrans starts from, so this set is found among
            // the keys.
            var startStateDfa = EpsilonClose(new Set<int>(nfa.StartState), nfa.Transitions);
            // Numbers the sets from 0 in key enumeration order; these ids index transitions and
            // the cache arrays.
            var renamer = MakeRenamer(states);
            this.transitions = Rename(renamer, transitions);
            this.startState = renamer[startStateDfa];
            this.acceptStates = GetAcceptStates(states, renamer, nfa.ExitState);

            masks = new string[this.transitions.Length];
            autoCompletes = new string[this.transitions.Length];
            autoCompletesNext = new int[this.transitions.Length];

            // Runs last because it needs transitions and acceptStates.
            BuildCache();
        }

        public bool AutoComplete { get; set; }

        public string DefaultMask
        {
            get
            {
                return masks[0];
            }
        }

        public MatchState IsMatch(string data)
        {
            return IsMatch(data, null, null);
        }

        public MatchState IsMatch(string data, Action<string> completePartialMatch)
        {
            return IsMatch(data, completePartialMatch, null);
        }

        /// <summary>
        /// Runs the input through the DFA from startState with no backtracking, and returns Invalid
        /// at the first character that has no transition. completePartialMatch receives the input
        /// extended by the forced literal run, and getMask receives the mask for what is still
        /// expected.
        /// </summary>
        public MatchState IsMatch(string data, Action<string> completePartialMatch, Action<string> getMask)
        {
            var state = startState;

            IDictionary<char, int> transition = null;
            foreach (var ch in data)
            {
                int newState;

                // An exact key wins over the class keys, and the classes are tried in the fixed
                // order below; the first one that fits is taken. The DFA keeps a literal and a
                // class as separate keys, so if a state has both a '5' edge and a digit edge, the
                // character '5' follows only the literal edge.
                transition = transitions[state];
                if (transition.TryGetValue(ch, out newState))
                {
                    state = newState;
                    continue;
                }

                // DigitChar accepts only ASCII 0-9 through IsDigit. The word and alphanumeric
                // tests below use char.IsLetterOrDigit, which also accepts other Unicode letters
                // and digits.
                if (transition.TryGetValue(DigitChar, out newState) && IsDigit(ch))
                {
                    state = newState;
                    continue;
                }

                if (transition.TryGetValue(WordChar, out newState) && (char.IsLetterOrDigit(ch) || ch == '_'))
                {
                    state = newState;
                    continue;
                }

                if (transition.TryGetValue(LetterCharUpperCase, out newState) && char.IsLetter(ch) && char.IsUpper(ch))
                {
                    state = newState;
                    continue;
                }

                if (transition.TryGetValue(LetterCharLowerCase, out newState) && char.IsLetter(ch) && char.IsLower(ch))
                {
                    state = newState;
                    continue;
                }

                if (transition.TryGetValue(LetterChar, out newState) && char.IsLetter(ch))
                {
                    state = newState;
                    continue;
                }

                if (transition.TryGetValue(AlphaNumericChar, out newState) && char.IsLetterOrDigit(ch))
                {
                    state = newState;
                    continue;
                }

                // AnyChar excludes carriage return and line feed.
                if (transition.TryGetValue(AnyChar, out newState) && ch != '\r' && ch != '\n')
                {
                    state = newState;
                    continue;
                }

                return MatchState.Invalid;
            }

            // In an accepting state nothing more is required, so the mask is empty.
            if (acceptStates.Contains(state))
            {
                if (getMask != null)
                    getMask(string.Empty);

                transition = transitions[state];
                // Outgoing edges mean longer input could still match, so the result is Match; an
                // accepting state with no edges gives MatchComplete.
                if (transition == null || transition.Count > 0)
                    return MatchState.Match;

                return MatchState.MatchComplete;
            }
            else
            {
                // Without AutoComplete the callback is dropped, so only the mask of the current
                // state is reported.
                if (!AutoComplete)
                    completePartialMatch = null;
            }

            if (completePartialMatch != null)
            {
                // Example with pattern ab\d: after empty input the start state's run is "ab", so
                // the callback gets "ab" and getMask gets the mask of the state after b, which is
                // one mask char.
                completePartialMatch(data + autoCompletes[state]);
                if (getMask != null)
                    getMask(masks[autoCompletesNext[state]]);
            }
            else if (getMask != null)
                getMask(masks[state]);

            return MatchState.PartialMatch;
        }

        public override string ToString()
        {
            return expression.ToString();
        }

        /// <summary>
        /// Follows a chain of states that each have exactly one literal transition and collects
        /// those literals. It stops at an accepting state, at a state with zero or several edges,
        /// or before a class marker, since a class cannot be filled in automatically. For ab\d from
        /// the start state it appends a and b, halts at the digit edge, and stores "ab" along with
        /// the state after b.
        /// </summary>
        private void BuildAutoComplete(int currentState)
        {
            // Accepting states were preset to empty in BuildCache, so they are skipped here.
            if (autoCompletes[currentState] == null)
            {
                var state = currentState;

                var sb = new StringBuilder();
                IDictionary<char, int> trans;
                do
                {
                    trans = transitions[state];
                    if (trans.Count == 1)
                    {
                        var ch = trans.Keys.First();
                        if (IsSpecialChar(ch))
                            break;

                        sb.Append(ch);
                        state = trans[ch];
                    }
                }
                while (trans.Count == 1 && !acceptStates.Contains(state));

                autoCompletes[currentState] = sb.ToString();
                autoCompletesNext[currentState] = state;
            }
        }

        /// <summary>
        /// The order of steps matters: BuildLevels reads the autocomplete runs, and the levels must
        /// exist before masks are computed. Each accepting state gets an empty mask, an empty run,
        /// and itself as the next state.
        /// </summary>
        private void BuildCache()
        {
            foreach (var acceptState in acceptStates)
            {
                masks[acceptState] = string.Empty;
                autoCompletes[acceptState] = string.Empty;
                autoCompletesNext[acceptState] = acceptState;
            }

            foreach (var state in Enumerable.Range(0, this.transitions.Length))
                BuildAutoComplete(state);

            // Level 0 starts from the accepting states, and BuildLevels then walks predecessors
            // backwards from there.
            BuildLevels(0, new Set<int>(acceptStates));

            // Appends one more level after all those built by BuildLevels; VisitLevels processes
            // it last.
            stateLevels.Add(new Set<int>(0));
            VisitLevels(0, CalculateMaskForState);
        }

        /// <summary>
        /// Each round collects predecessors of the current level that have no level yet, then
        /// recurses with them as the next level. A non-accepting state with a nonempty
        /// single-literal run also joins the level of the state its run ends in.
        /// </summary>
        private void BuildLevels(int level, Set<int> states)
        {
            // A level is created the first time its index is reached; otherwise the states are
            // added to the existing set.
            if (stateLevels.Count == level)
                stateLevels.Add(states);
            else
                stateLevels[level].AddRange(states);

            var levelBound = new Set<int>();
            foreach (var state in states)
            {
                if (masks[state] == null) // No mask for final states
                {
                    var trans = transitions[state];
                    if (trans.Count == 1)
                    {
                        var autoComplete = autoCompletes[state];
                        if (autoComplete.Length > 0)
                        {
                            var stateLevel = GetBestLevel(autoCompletesNext[state]);
                            stateLevels[stateLevel].Add(state);
                        }
                    }
                }

                // Predecessors of the start state are not searched, and the scan begins at id 1,
                // so id 0 is never collected here.
                if (state != startState)
                {
                    for (int i = 1; i < transitions.Length; i++)
                    {
                        var trans = transitions[i];
                        if (trans.Values.Contains(state))
                        {
                            var bestLevel = GetBestLevel(i);
                            // Only states without a level are queued, which stops the walk on
                            // cycles.
                            if (bestLevel == int.MaxValue)
                                levelBound.Add(i);
                        }
                    }
                }
            }

            if (levelBound.Count > 0)
                BuildLevels(level + 1, levelBound);
        }

        /// <summary>
        /// Calls the action for every state, level by level from level 0 upward, so states nearer
        /// acceptance are handled first.
        /// </summary>
        private void VisitLevels(int level, Action<int, int> levelAndStateAction)
        {
            if (stateLevels.Count == level)
                return;

            var states = stateLevels[level];
            foreach (var state in states)
                levelAndStateAction(level, state);

            VisitLevels(level + 1, levelAndStateAction);
        }

        /// <summary>
        /// Builds a state's mask from masks already computed for its successors. With one edge it
        /// prepends the mask char for a class, or the literal itself; for ab\d with mask ● the
        /// states give ●, then b●, then ab●.
        /// </summary>
        private void CalculateMaskForState(int level, int state)
        {
            if (masks[state] == null) // No mask for final states
            {
                var trans = transitions[state];
                if (trans.Count == 1)
                {
                    var next = trans.First();

                    var nextStateMask = masks[next.Value];
                    if (IsSpecialChar(next.Key))
                        masks[state] = mask + nextStateMask;
                    else
                        masks[state] = next.Key == default(char) ? nextStateMask : next.Key + nextStateMask;

                    return;
                }

                // Only successors on a lower level count, because their masks are already set;
                // edges to the same or a higher level, such as loops, are ignored.
                var nextMasks = trans.Where(next => GetBestLevel(next.Value) < level).Select(nm => masks[nm.Value]).ToArray();
                var nextMask = nextMasks[0];
                if (nextMasks.Length > 1)
                {
                    // When all branches agree, one mask char for this state's own edge goes in
                    // front of the shared mask.
                    if (nextMasks.All(nm => nm == nextMask))
                    {
                        masks[state] = mask + nextMask;
                        return;
                    }

                    // Otherwise the shortest candidates are taken, and the smallest by the default
                    // string comparer is kept.
                    var shortestMasks = nextMasks.GroupBy(nm => nm.Length).OrderBy(g => g.Key).First().Distinct().ToArray();
                    nextMask = shortestMasks.Min();
                }

                if (nextMask.Length > 0)
                {
                    int i = 0;
                    // When lengths differ, i becomes the first position from which the rest of
                    // nextMask is a suffix of every candidate, and the part before it turns into
                    // mask chars. Example: candidates -● and ●-● give nextMask -●, i=0 and mask
                    // ●-●; candidates ab and xyz give i=2 and mask ●●●.
                    if (!nextMasks.All(nm => nm.Length == nextMask.Length))
                    {
                        for (; i < nextMask.Length; i++)
                        {
                            var substring = nextMask.Substring(i);
                            if (nextMasks.All(nm => nm.EndsWith(substring)))
                                break;
                        }
                    }

                    // One mask char stands for this state's own edge, plus i more for the prefix
                    // the candidates do not share.
                    masks[state] = new string(mask, i + 1) + nextMask.Substring(i);
                }
                else
                    masks[state] = mask.ToString();
            }
        }

        /// <summary>
        /// Returns the first level holding the state, or int.MaxValue when no level does; callers
        /// treat that value as "not yet assigned".
        /// </summary>
        private int GetBestLevel(int state)
        {
            for (int stateLevel = 0; stateLevel < this.stateLevels.Count; stateLevel++)
            {
                var levelStates = stateLevels[stateLevel];
                if (levelStates.Contains(state))
                    return stateLevel;
            }

            return int.MaxValue;
        }

        private static Set<int> GetAcceptStates(IEnumerable<Set<int>> states, IDictionary<Set<int>, int> renamer, int exit)
        {
            var acceptStates = new Set<int>();

            foreach (var stateSet in states)
            {
                if (stateSet.Contains(exit))
                    acceptStates.Add(renamer[stateSet]);
            }

            return acceptStates;
        }

        /// <summary>
        /// Works through a queue of closed NFA state sets, grouping each set's labelled edges by
        /// label and closing each group's targets under epsilon edges.
        /// </summary>
        private static IDictionary<Set<int>, IDictionary<char, Set<int>>> CompositeDfaTrans(int s0, IDictionary<int, List<Transition>> trans)
        {
            var d0 = EpsilonClose(new Set<int>(s0), trans);

            var unmarked = new Queue<Set<int>>();
            unmarked.Enqueue(d0);

            var dtran = new Dictionary<Set<int>, IDictionary<char, Set<int>>>();

            while (unmarked.Count != 0)
            {
                var T = unmarked.Dequeue();

                // A set already expanded is skipped, so each distinct set gets one row even if it
                // is queued many times; this is what ends the loop.
                if (!dtran.ContainsKey(T))
                {
                    var moveTable = new Dictionary<char, Set<int>>();

                    Set<int> values;
                    foreach (int s in T)
                    {
                        foreach (var tran in trans[s])
                        {
                            // Label default(char) marks an epsilon edge; such edges are followed
                            // only by EpsilonClose, so the DFA has no epsilon keys.
                            if (tran.Lab != default(char))
                            {
                                if (!moveTable.TryGetValue(tran.Lab, out values))
                                {
                                    values = new Set<int>();
                                    moveTable.Add(tran.Lab, values);
                                }

                                values.Add(tran.Target);
                            }
                        }
                    }

                    var eClose = new Dictionary<char, Set<int>>();
                    foreach (var kvp in moveTable)
                    {
                        var close = EpsilonClose(kvp.Value, trans);
                        eClose.Add(kvp.Key, close);

                        // Targets are queued even if they were seen before; the check above
                        // discards the repeats.
                        unmarked.Enqueue(close);
                    }

                    dtran.Add(T, eClose);
                }
            }

            return dtran;
        }

        /// <summary>
        /// Adds every state reachable over '\0' edges; the input states are part of the result.
        /// </summary>
        private static Set<int> EpsilonClose(IEnumerable<int> S, IDictionary<int, List<Transition>> trans)
        {
            // The queue makes the order breadth-first. The result is the same set in any order.
            var queue = new Queue<int>(S);
            var closed = new Set<int>(S);

            while (queue.Count != 0)
            {
                int st = queue.Dequeue();
                foreach (var tran in trans[st])
                {
                    if (tran.Lab == '\0' && !closed.Contains(tran.Target))
                    {
                        closed.Add(tran.Target);
                        queue.Enqueue(tran.Target);
                    }
                }
            }

            return closed;
        }

        /// <summary>
        /// ASCII digits only.
        /// </summary>
        private static bool IsDigit(char ch)
        {
            return ch >= '0' && ch <= '9';
        }

        /// <summary>
        /// True for the seven class markers, which autocomplete stops at and masks show as the mask
        /// char.
        /// </summary>
        private static bool IsSpecialChar(char ch)
        {
            return ch == DigitChar || ch == WordChar || ch == LetterCharLowerCase || ch == LetterCharUpperCase || ch == LetterChar || ch == AlphaNumericChar || ch == AnyChar;
        }

        private static IDictionary<Set<int>, int> MakeRenamer(IEnumerable<Set<int>> states)
        {
            var renamer = new Dictionary<Set<int>, int>();
            int id = 0;

            foreach (var state in states)
                renamer.Add(state, id++);

            return renamer;
        }

        /// <summary>
        /// Builds an array indexed by id; each entry maps every key to the renamed target id.
        /// </summary>
        private static IDictionary<char, int>[] Rename(IDictionary<Set<int>, int> renamer, IEnumerable<KeyValuePair<Set<int>, IDictionary<char, Set<int>>>> trans)
        {
            var ren = Enumerable.Repeat((IDictionary<char, int>)null, renamer.Count).ToArray();

            Set<int> key;
            Dictionary<char, int> val;
            foreach (var kvp in trans)
            {
                key = kvp.Key;
                val = new Dictionary<char, int>();

                foreach (var kv in kvp.Value)
                    val.Add(kv.Key, renamer[kv.Value]);

                ren[renamer[key]] = val;
            }

            return ren;
        }
    }

    /// <summary>
    /// Builds the pattern tree. Each node's Make produces an NFA piece with one start state and one
    /// exit state, and pieces are joined by edges labelled default(char), which act as epsilon
    /// edges.
    /// </summary>
    internal static class Expression
    {
        private sealed class SymbolExpression : IExpression
        {
            private readonly char sym;

            public SymbolExpression(char sym)
            {
                this.sym = sym;
            }

            /// <summary>
            /// Two fresh states joined by one edge labelled with the symbol. With default(char)
            /// that edge is epsilon, so Empty matches the empty string.
            /// </summary>
            public Nfa Make(NameSource names)
            {
                int s0 = names.Next();
                int s1 = names.Next();
                var n = new Nfa(s0, s1);
                n.AddTrans(s0, sym, s1);

                return n;
            }

            public bool IsEmpty
            {
                get { return sym == default(char); }
            }

            public override string ToString()
            {
                switch (sym)
                {
                    case Regex.AnyChar:
                        return ".";

                    case Regex.DigitChar:
                        return "\\d";

                    case Regex.WordChar:
                        return "\\w";

                    case Regex.LetterCharUpperCase:
                        return "[A-Z]";

                    case Regex.LetterCharLowerCase:
                        return "[a-z]";

                    case Regex.LetterChar:
                        return "[a-zA-Z]";

                    case Regex.AlphaNumericChar:
                        return "[0-9a-zA-Z]";
                }

                return sym.ToString();
            }

            public static readonly IExpression Empty = new SymbolExpression(default(char));
        }

        private sealed class SequenceExpression : IExpression
        {
            private readonly IExpression r1;
            private readonly IExpression r2;

            public SequenceExpression(IExpression r1, IExpression r2)
            {
                this.r1 = r1;
                this.r2 = r2;
            }

            /// <summary>
            /// An epsilon edge joins the first piece's exit to the second piece's start.
            /// </summary>
            public Nfa Make(NameSource names)
            {
                var n1 = r1.Make(names);
                var n2 = r2.Make(names);
                var n = new Nfa(n1.StartState, n2.ExitState);

                foreach (var kvp in n1.Transitions)
                    n.AddTrans(kvp);

                foreach (var kvp in n2.Transitions)
                    n.AddTrans(kvp);

                n.AddTrans(n1.ExitState, default(char), n2.StartState);
                return n;
            }

            public override string ToString()
            {
                return string.Format("{0}{1}", r1, r2);
            }
        }

        private sealed class AlternationExpression : IExpression
        {
            private readonly IExpression r1;
            private readonly IExpression r2;

            public AlternationExpression(IExpression r1, IExpression r2)
            {
                this.r1 = r1;
                this.r2 = r2;
            }

            /// <summary>
            /// A new start state forks by epsilon to both branches, and both exits join by epsilon
            /// at a new exit state.
            /// </summary>
            public Nfa Make(NameSource names)
            {
                var n1 = r1.Make(names);
                var n2 = r2.Make(names);
                int s0 = names.Next();
                int s1 = names.Next();
                var n = new Nfa(s0, s1);

                foreach (var kvp in n1.Transitions)
                    n.AddTrans(kvp);

                foreach (var kvp in n2.Transitions)
                    n.AddTrans(kvp);

                n.AddTrans(s0, default(char), n1.StartState);
                n.AddTrans(s0, default(char), n2.StartState);
                n.AddTrans(n1.ExitState, default(char), s1);
                n.AddTrans(n2.ExitState, default(char), s1);

                return n;
            }

            public override string ToString()
            {
                // Optional is built as an alternation with Empty, so it prints as ?.
                var se = r2 as SymbolExpression;
                if (se != null && se.IsEmpty)
                    return string.Format("({0})?", r1);

                return string.Format("({0}|{1})", r1, r2);
            }
        }

        private sealed class StarExpression : IExpression
        {
            private readonly IExpression r;

            public StarExpression(IExpression r)
            {
                this.r = r;
            }

            /// <summary>
            /// One new state serves as both start and exit, with epsilon edges into the body and
            /// back, so zero repetitions also match.
            /// </summary>
            public Nfa Make(NameSource names)
            {
                var n = r.Make(names);
                int s0 = names.Next();
                var si = new Nfa(s0, s0);

                foreach (var kvp in n.Transitions)
                    si.AddTrans(kvp);

                si.AddTrans(s0, default(char), n.StartState);
                si.AddTrans(n.ExitState, default(char), s0);
                return si;
            }

            public override string ToString()
            {
                return string.Format("({0})*", r);
            }
        }

        public static IExpression Alternation(this IExpression r1, IExpression r2)
        {
            return new AlternationExpression(r1, r2);
        }

        /// <summary>
        /// Builds a character range as an alternation of every char in it, swapping reversed bounds
        /// first; Range('c','a') gives ((a|b)|c).
        /// </summary>
        public static IExpression Range(char start, char end)
        {
            if (start > end)
            {
                var tmp = start;
                start = end;
                end = tmp;
            }

            return Alternation(Enumerable.Range(start, end - start + 1).Select(i => new SymbolExpression((char)i)).ToArray());
        }

        /// <summary>
        /// Chains count copies with Sequence. The same instance is reused, but each Make call takes
        /// fresh state ids, so the copies share no states; count 3 gives ((e e) e).
        /// </summary>
        public static IExpression Count(this IExpression expression, int count)
        {
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count", "Count should be 1 or higher.\n\neg: (Test){2}");
            
            var expressions = Enumerable.Repeat(expression, count).ToArray();
            var n = expressions[0];
            for (int i = 1; i < expressions.Length; ++i)
                n = Sequence(n, expressions[i]);

            return n;
        }

        public static IExpression Optional(this IExpression expr)
        {
            return Alternation(expr, SymbolExpression.Empty);
        }

        /// <summary>
        /// Matches at least count repetitions: exactly count, then any number more.
        /// </summary>
        public static IExpression Minimum(this IExpression expression, int count)
        {
            return Sequence(expression.Count(count), expression.Star());
        }

        public static IExpression Plus(this IExpression expr)
        {
            return Sequence(expr, expr.Star());
        }

        /// <summary>
        /// Builds bounded repetition as the alternation of each exact count; min 2 and max 4 give
        /// e{2}|e{3}|e{4}. A min of 0 throws.
        /// </summary>
        public static IExpression Range(this IExpression expr, int min, int max)
        {
            if (min <= 0)
                throw new ArgumentOutOfRangeException("min", "Minimum should be 1 or higher.");

            if (max < min)
                throw new ArgumentOutOfRangeException("max", "Maximum should be higher then Minimum.");

            if (min != max)
                return Alternation(Enumerable.Range(min, max - min + 1).Select(count => expr.Count(count)).ToArray());

            return expr.Count(min);
        }

        public static IExpression Sequence(this IExpression r1, IExpression r2)
        {
            return new SequenceExpression(r1, r2);
        }

        public static IExpression Star(this IExpression r)
        {
            return new StarExpression(r);
        }

        public static IExpression Symbol(char sym)
        {
            return new SymbolExpression(sym);
        }

        /// <summary>
        /// Maps the known escapes to class markers and \s to space or tab. Any other text becomes a
        /// sequence of literal chars, and an empty string returns null.
        /// </summary>
        public static IExpression Symbol(string sym)
        {
            if (sym == null)
                throw new ArgumentNullException("sym");

            if (sym == "\\d")
                return new SymbolExpression(Regex.DigitChar);

            if (sym == "\\u")
                return new SymbolExpression(Regex.LetterCharUpperCase);

            if (sym == "\\l")
                return new SymbolExpression(Regex.LetterCharLowerCase);

            if (sym == "\\L")
                return new SymbolExpression(Regex.LetterChar);

            if (sym == "\\A")
                return new SymbolExpression(Regex.AlphaNumericChar);

            if (sym == "\\w")
                return new SymbolExpression(Regex.WordChar);

            if (sym == "\\s")
                return new SymbolExpression(' ').Alternation(new SymbolExpression('\t'));

            IExpression n = null;
            foreach (char c in sym)
            {
                if (n == null)
                    n = new SymbolExpression(c);
                else
                    n = new SequenceExpression(n, new SymbolExpression(c));
            }

            return n;
        }
        
        public static IExpression Empty
        {
            get
            {
                return SymbolExpression.Empty;
            }
        }

        /// <summary>
        /// Left-folds the list, so a, b, c become ((a|b)|c).
        /// </summary>
        private static IExpression Alternation(params IExpression[] expressions)
        {
            IExpression r = expressions[0];

            if (expressions.Length > 1)
            {
                for (var i = 1; i < expressions.Length; i++)
                    r = r.Alternation(expressions[i]);
            }

            return r;
        }
    }
}
