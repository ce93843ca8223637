// Stand-in for the framework's model object interfaces: objects, object sets and queries.
using System;

namespace Cyvovo.Core.Model
{
    /// <summary>Any object a model reports in its notifications.</summary>
    public interface IObjectBase
    {
    }

    /// <summary>An object stored in a model (a feature, a net element, a task ...).</summary>
    public interface IObjectItem : IObjectBase
    {
    }

    /// <summary>An object that only lives while a tool runs; the explorer ignores it.</summary>
    public class TemporaryBaseObjectItem : IObjectItem
    {
    }

    /// <summary>The result of a query: an indexed set of objects.</summary>
    public interface IObjectSet
    {
        int Count { get; }

        IObjectBase GetItem(int index);
    }

    /// <summary>A query on one model, the one ModelId names.</summary>
    public interface IQuery
    {
        Guid ModelId { get; }
    }
}
