/*
 * Builds TaskFolderNode entries for task folders that pass a search filter. CanBuildObject accepts
 * a QuadriTaskFolder only when FilterHelper matches it against the stored search text, and Build
 * returns null for anything it rejects.
 */
using Cyvovo.Core.UI.VisualNodes;

using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
    public class TaskFolderBuilder : ExplorerNodeBuilderBase
    {
        /// <summary>
        /// Starts empty and changes only through SearchString; it is handed to FilterHelper on each
        /// check.
        /// </summary>
        private string m_searchString = "";

        public TaskFolderBuilder(ModelExplorerControl parent)
            : base(parent)
        {
        }

        public override NodeBase Build(object obj, NodeFactory factory)
        {
            if (CanBuildObject(obj))
                return new TaskFolderNode(obj as QuadriTaskFolder, ParentControl);
            else
                return null;
        }

        public override bool CanBuildObject(object obj)
        {
            if (obj is QuadriTaskFolder && FilterHelper.MatchesSearchString(obj as ITaskFolder, m_searchString))
            {
                return true;
            }
            return false;
        }

        public override System.Type ObjectType
        {
            get { return typeof(QuadriTaskFolder); }
        }

        /// <summary>
        /// Only stores the value; it applies to later CanBuildObject calls.
        /// </summary>
        public void SearchString(string StringToSearchFor)
        {
            m_searchString = StringToSearchFor;
        }

        /// <summary>
        /// Compares the definition's model, read through a QuadriBase cast, with the data manager's
        /// active model.
        /// </summary>
        protected bool IsPartOfActiveModel(QuadriTaskDefinition td)
        {
            return ((QuadriBase)td).Model == Cyvovo.Core.Application.ApplicationBase.DataManager.ActiveModel;
        }
    }
}
