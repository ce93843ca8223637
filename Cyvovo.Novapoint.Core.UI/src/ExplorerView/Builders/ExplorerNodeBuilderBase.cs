/*
 * Shared base for explorer node builders, holding the owning ModelExplorerControl that derived
 * builders pass to each node they create.
 */
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   public abstract class ExplorerNodeBuilderBase : NodeBuilderBase
   {
      public ExplorerNodeBuilderBase(ModelExplorerControl parent)
      {
         m_parent = parent;
      }

      private ModelExplorerControl m_parent;

      protected ModelExplorerControl ParentControl
      {
         get { return m_parent; }
      }

      protected bool ShowCountersForNodes
      {
         // Read from the parent on every access, so it follows later changes.
         get 
         {
            return m_parent.ShowCountersForNodes;
         }
      }
   }
}
