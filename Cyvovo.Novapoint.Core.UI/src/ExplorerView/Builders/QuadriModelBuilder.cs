/*
 * Creates a QuadriModelNode for any QuadriModel without filtering, returns null for other objects,
 * and reports QuadriModel as the handled object type.
 */
using Cyvovo.Core.UI.VisualNodes;

using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
	public class QuadriModelBuilder : ExplorerNodeBuilderBase
	{
		public QuadriModelBuilder(ModelExplorerControl parent)
			: base(parent)
		{ }

		public override NodeBase Build(object obj, NodeFactory factory)
		{
			if (CanBuildObject(obj))
				return new QuadriModelNode((QuadriModel)obj, ParentControl);
			return null;
		}

		public override bool CanBuildObject(object obj)
		{
			return obj is QuadriModel;
		}

		public override System.Type ObjectType
		{
			get { return typeof(QuadriModel); }
		}
	}
}
