/*
 * Holds a nondeterministic automaton as a start state, an exit state and a map from each state to
 * its outgoing labelled transitions. Transitions are either appended one at a time or a state's
 * whole list is replaced at once.
 */
using System;
using System.Collections.Generic;

namespace Zalbefen.Module.View.Controls.RegularExpressions
{
    internal sealed class Nfa
    {
        internal Nfa(Int32 startState, Int32 exitState)
        {
            this.StartState = startState;
            this.ExitState = exitState;
            this.Transitions = new Dictionary<Int32, List<Transition>>();
            // The exit state gets an empty list so it is a key even with no outgoing transitions.
            // When start and exit are equal, no entry is made here.
            if (!startState.Equals(exitState))
                this.Transitions.Add(exitState, new List<Transition>());
        }

        public Int32 StartState { get; private set; }
        public Int32 ExitState { get; private set; }
        internal IDictionary<Int32, List<Transition>> Transitions { get; private set; }

        public void AddTrans(Int32 s1, Char lab, Int32 s2)
        {
            List<Transition> tr;

            if (!this.Transitions.TryGetValue(s1, out tr))
            {
                tr = new List<Transition>();
                this.Transitions.Add(s1, tr);
            }

            tr.Add(new Transition(lab, s2));
        }


        internal void AddTrans(KeyValuePair<Int32, List<Transition>> tr)
        {
            // Removing first lets an existing key be replaced instead of making Add throw. The
            // list is stored as given.
            this.Transitions.Remove(tr.Key);
            this.Transitions.Add(tr.Key, tr.Value);
        }

    }
}
