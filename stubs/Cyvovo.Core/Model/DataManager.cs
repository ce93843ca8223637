// Stand-in for the framework's data manager: the application's current model set, and one place to
// hear about every change in the models of that set.
using System;
using System.Linq;

namespace Cyvovo.Core.Model
{
    public class DataManager
    {
        private ModelSet m_CurrentModelSet;

        /// <summary>
        /// Setting another set raises ModelRemoved for each model of the old set, ModelAdded for each
        /// model of the new one, then CurrentModelSetChanged.
        /// </summary>
        public ModelSet CurrentModelSet
        {
            get { return m_CurrentModelSet; }
            set
            {
                if (m_CurrentModelSet == value)
                    return;
                if (m_CurrentModelSet != null)
                {
                    m_CurrentModelSet.ModelAdded -= ModelSet_ModelAdded;
                    m_CurrentModelSet.ModelRemoved -= ModelSet_ModelRemoved;
                    foreach (IModel model in m_CurrentModelSet.Models)
                        Forget(model);
                }
                m_CurrentModelSet = value;
                if (m_CurrentModelSet != null)
                {
                    m_CurrentModelSet.ModelAdded += ModelSet_ModelAdded;
                    m_CurrentModelSet.ModelRemoved += ModelSet_ModelRemoved;
                    foreach (IModel model in m_CurrentModelSet.Models)
                        Follow(model);
                }
                CurrentModelSetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The active model of the current set; null without a set.</summary>
        public IModel ActiveModel => m_CurrentModelSet?.ActiveModel;

        public event EventHandler CurrentModelSetChanged;
        public event EventHandler<ModelEventArgs> ModelAdded;
        public event EventHandler<ModelEventArgs> ModelRemoved;
        public event EventHandler<ObjectModelEventArgs> ObjectsAdded;
        public event EventHandler<ObjectModelEventArgs> ObjectsRemoved;
        public event EventHandler<ObjectModelEventArgs> ObjectsUpdated;
        public event EventHandler<ModelListEventArgs> BatchUpdatesPerformed;

        /// <summary>The model of the current set with this id, or null.</summary>
        public IModel FindModel(Guid modelId)
        {
            return m_CurrentModelSet?.Models.FirstOrDefault(m => m.ModelId == modelId);
        }

        /// <summary>Asks the model the query's ModelId names to run it; null when there is no such model.</summary>
        public IObjectSet RunQueryInMemory(IQuery query)
        {
            return FindModel(query.ModelId)?.RunQueryInMemory(query);
        }

        private void ModelSet_ModelAdded(object sender, ModelSetEventArgs e)
        {
            Follow(e.Model);
        }

        private void ModelSet_ModelRemoved(object sender, ModelSetEventArgs e)
        {
            Forget(e.Model);
        }

        private void Follow(IModel model)
        {
            model.ObjectsAdded += Model_ObjectsAdded;
            model.ObjectsRemoved += Model_ObjectsRemoved;
            model.ObjectsUpdated += Model_ObjectsUpdated;
            model.BatchUpdatePerformed += Model_BatchUpdatePerformed;
            ModelAdded?.Invoke(this, new ModelEventArgs(model));
        }

        private void Forget(IModel model)
        {
            model.ObjectsAdded -= Model_ObjectsAdded;
            model.ObjectsRemoved -= Model_ObjectsRemoved;
            model.ObjectsUpdated -= Model_ObjectsUpdated;
            model.BatchUpdatePerformed -= Model_BatchUpdatePerformed;
            ModelRemoved?.Invoke(this, new ModelEventArgs(model));
        }

        private void Model_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {
            ObjectsAdded?.Invoke(sender, e);
        }

        private void Model_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            ObjectsRemoved?.Invoke(sender, e);
        }

        private void Model_ObjectsUpdated(object sender, ObjectModelEventArgs e)
        {
            ObjectsUpdated?.Invoke(sender, e);
        }

        private void Model_BatchUpdatePerformed(object sender, ObjectModelBatchEventArgs e)
        {
            BatchUpdatesPerformed?.Invoke(sender, new ModelListEventArgs(new[] { (IModel)sender }));
        }
    }
}
