// Stand-in for the framework's placeholder for a model that is listed but could not be loaded.
using System;

namespace Cyvovo.Core.Model
{
    public class UnloadedModelProxy : IModel
    {
        public UnloadedModelProxy(string name, string statusText)
        {
            Name = name;
            StatusText = statusText;
        }

        public string Name { get; }

        /// <summary>Why the model is not loaded, for example "file not found".</summary>
        public string StatusText { get; }

        /// <summary>An unloaded model has no id of its own.</summary>
        public Guid ModelId => Guid.Empty;

        public event EventHandler<ObjectModelEventArgs> ObjectsAdded;
        public event EventHandler<ObjectModelEventArgs> ObjectsRemoved;
        public event EventHandler<ObjectModelEventArgs> ObjectsUpdated;
        public event EventHandler<ObjectModelBatchEventArgs> BatchUpdatePerformed;

        /// <summary>There is nothing loaded to query.</summary>
        public IObjectSet RunQueryInMemory(IQuery query)
        {
            return null;
        }
    }
}
