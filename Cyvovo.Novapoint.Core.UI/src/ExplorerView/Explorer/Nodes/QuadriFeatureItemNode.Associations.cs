using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
  public partial class QuadriFeatureItemNode
  {
    /// <summary>
    /// Adds a child node for each feature the attribute associates this feature with. An
    /// attribute that is no association adds none.
    /// </summary>
    private void FeatureChildren(QuadriBaseAttribute attribute)
    {
      QuadriAssociationAttribute association = attribute as QuadriAssociationAttribute;
      if (association == null)
        return;

      QuadriFeatureSet features = association.GetAssociatedFeatures();
      for (int i = 0; i < features.Count; i++)
      {
        this.m_Children.Add(new QuadriAssociatedFeatureItemNode(features.GetItem(i), this, this.Owner));
      }
    }
  }
}
