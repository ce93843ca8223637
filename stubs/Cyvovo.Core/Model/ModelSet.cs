// Stand-in for the framework's model set: the models an application has open, one of them active.
using System;
using System.Collections.Generic;

namespace Cyvovo.Core.Model
{
    public class ModelSetEventArgs : EventArgs
    {
        public ModelSetEventArgs(IModel model)
        {
            Model = model;
        }

        public IModel Model { get; }
    }

    public class ModelSet
    {
        private readonly List<IModel> m_Models = new List<IModel>();
        private IModel m_ActiveModel;

        public ModelSet()
        {
            Models = m_Models.AsReadOnly();
        }

        /// <summary>The models in the order they were added.</summary>
        public IList<IModel> Models { get; }

        /// <summary>Setting it raises ActiveModelChanged when the model differs.</summary>
        public IModel ActiveModel
        {
            get { return m_ActiveModel; }
            set
            {
                if (m_ActiveModel == value)
                    return;
                m_ActiveModel = value;
                ActiveModelChanged?.Invoke(this, new ModelSetEventArgs(value));
            }
        }

        public event EventHandler<ModelSetEventArgs> ActiveModelChanged;
        public event EventHandler<ModelSetEventArgs> ModelAdded;
        public event EventHandler<ModelSetEventArgs> ModelRemoved;

        public void AddModel(IModel model)
        {
            m_Models.Add(model);
            ModelAdded?.Invoke(this, new ModelSetEventArgs(model));
        }

        /// <summary>Removing the active model leaves no model active.</summary>
        public void RemoveModel(IModel model)
        {
            if (!m_Models.Remove(model))
                return;
            if (m_ActiveModel == model)
                ActiveModel = null;
            ModelRemoved?.Invoke(this, new ModelSetEventArgs(model));
        }
    }
}
