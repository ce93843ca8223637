// Stand-in for the framework's model interface: what the data manager needs of every model.
using System;

namespace Cyvovo.Core.Model
{
    public interface IModel
    {
        string Name { get; }

        Guid ModelId { get; }

        event EventHandler<ObjectModelEventArgs> ObjectsAdded;
        event EventHandler<ObjectModelEventArgs> ObjectsRemoved;
        event EventHandler<ObjectModelEventArgs> ObjectsUpdated;
        event EventHandler<ObjectModelBatchEventArgs> BatchUpdatePerformed;

        /// <summary>Runs a query on the model's loaded objects; null when the model cannot answer it.</summary>
        IObjectSet RunQueryInMemory(IQuery query);
    }
}
