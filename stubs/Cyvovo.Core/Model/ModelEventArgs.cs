// Stand-in for the framework's model event arguments.
using System;
using System.Collections.Generic;

namespace Cyvovo.Core.Model
{
    /// <summary>A model added to or removed from the data manager's model set.</summary>
    public class ModelEventArgs : EventArgs
    {
        public ModelEventArgs(IModel model)
        {
            Model = model;
        }

        public IModel Model { get; }
    }

    /// <summary>The models a batch update was performed on.</summary>
    public class ModelListEventArgs : EventArgs
    {
        public ModelListEventArgs(IEnumerable<IModel> models)
        {
            ObjectModelList = models;
        }

        public IEnumerable<IModel> ObjectModelList { get; }
    }

    /// <summary>Objects added to, removed from or updated in a model.</summary>
    public class ObjectModelEventArgs : EventArgs
    {
        public ObjectModelEventArgs(IEnumerable<IObjectBase> objects)
        {
            ObjectCollection = objects;
        }

        public IEnumerable<IObjectBase> ObjectCollection { get; }
    }

    /// <summary>A batch update ended: anything in the sending model may have changed.</summary>
    public class ObjectModelBatchEventArgs : EventArgs
    {
    }
}
