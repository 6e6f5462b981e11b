/*
 * Declares four match states and an interface producing an Nfa from a NameSource.
 */
namespace Zalbefen.Module.View.Controls.RegularExpressions
{
    internal enum MatchState
    {
        Invalid,

        Match,
        MatchComplete,
        PartialMatch,
    }

    internal interface IExpression
    {
        Nfa Make (NameSource names);
    }
}
