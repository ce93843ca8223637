// Stand-in for the maker's context-action helper: the queries that a set of chosen objects stand
// for, handed to other windows when objects are dragged out of a view. Here those are the chosen
// objects that are queries themselves (a query node's object).
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Core.UI
{
    public static class ContextActionHelper
    {
        public static List<IQuery> CollectQueriesFromMultipleSources(List<object> sources)
        {
            return sources.OfType<IQuery>().Distinct().ToList();
        }
    }
}
