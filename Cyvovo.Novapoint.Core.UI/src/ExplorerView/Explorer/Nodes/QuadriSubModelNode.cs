/*
 * A tree node for one Quadri sub-model, with child nodes for its features and net elements. The
 * constructor sets the active flag and subscribes to the current binder's ActiveModelChanged
 * event, and Dispose removes that subscription. The static constructor adds the node's icons to
 * the shared image table and registers its actions. Children are built lazily by GenerateChildren
 * according to the owner's view settings, and RefreshChildren rebuilds them. ImageKey picks an
 * icon from the model category and, for server models, from whether the model is active.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Cyvovo.Core.Selection;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class QuadriSubModelNode : ExplorerViewNodeBase
    {
      /// <summary>
      /// Keys into the shared ExplorerViewNodeBase.Images table; the static constructor stores a
      /// bitmap under each key.
      /// </summary>
      public const string ImageQuadriModel = "quadri_model_16";
      public const string ImageQuadriModelShared = "quadri_model_shared_16";
      public const string ImageQuadriModelReference = "model_referencetype_link_16";
      public const string ImageQuadriModelSharedInactive = "quadri_model_shared_inactive_16";
      
      /// <summary>
      /// Set by GenerateChildren when features are shown; it stays null until then.
      /// </summary>
      private FeaturesNode featuresNode = null;
      private bool m_IsActive = false;

      public QuadriSubModelNode(object tag, TreeListBase owner)
         : base(tag, owner)
      {
         // Active while the sub-model's model is the active model; ActiveModelChanged keeps it so.
         m_IsActive = ApplicationBase.DataManager.ActiveModel == SubModel.Model;
         // The subscription made here is matched by the removal in Dispose.
         RegisterEventHandlers();
      }

      public bool IsActive
      {
         get { return m_IsActive; }
      }

      protected override void Dispose(bool disposing)
      {
         // The binder event keeps a reference to this node through its handler, so the handler is
         // removed before base disposal.
         UnRegisterEventHandlers();
         base.Dispose(disposing);
      }
      private void RegisterEventHandlers()
      {
         Binder binder = Novapoint.CurrentBinder;
         // With no current binder, no handler is attached and the active flag is not updated
         // afterwards.
         if (binder != null) binder.ActiveModelChanged += ActiveModelChanged;
      }

      private void UnRegisterEventHandlers()
      {
         Binder binder = Novapoint.CurrentBinder;
         if (binder != null) binder.ActiveModelChanged -= ActiveModelChanged;
      }
      private void Model_TaskModelReloaded(object sender, EventArgs e)
      {
         RefreshChildren();
         NotifyPropertyChanged();
      }

      private void ModelModifiedChanged(object sender, EventArgs e)
      {
         NotifyPropertyChanged();
      }

      private void ActiveModelChanged(object sender, ModelSetEventArgs e)
      {
         // Active only when the newly set model is this node's sub-model's model.
         m_IsActive = (e.Model == this.SubModel.Model);
         // Raises a change notification so that the updated IsActive and ImageKey values can be
         // read.
         NotifyPropertyChanged();
      }
      static QuadriSubModelNode()
      {
         RegisterImages();
         // Each image is added only when its key is missing, so keys that are already present keep
         // their bitmaps.
         if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageQuadriModel))
         {
            BaseSvgImageHelper lHelper = BaseSvgImageHelper.Create();
            // SVG resources are rendered to bitmaps at the shared s_ImageSize.
            ExplorerViewNodeBase.Images.Add(ImageQuadriModel, lHelper.ConvertSvgToBitmap_FromResource("QuickBarSingleUserModel_svg", ConfigurationResources.QuickBarSingleUserModel_svg, ExplorerViewNodeBase.s_ImageSize.Width, ExplorerViewNodeBase.s_ImageSize.Height));
         }
         if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageQuadriModelShared))
         {
            BaseSvgImageHelper lHelper = BaseSvgImageHelper.Create();
            ExplorerViewNodeBase.Images.Add(ImageQuadriModelShared, lHelper.ConvertSvgToBitmap_FromResource("ExplorerBinderDataSetCloud_svg", ConfigurationResources.ExplorerBinderDataSetCloud_svg, ExplorerViewNodeBase.s_ImageSize.Width, ExplorerViewNodeBase.s_ImageSize.Height));
         }
         if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageQuadriModelReference))
         {
            // The reference icon is stored as a ready bitmap, without SVG conversion.
            ExplorerViewNodeBase.Images.Add(ImageQuadriModelReference, ConfigurationResources.model_referencetype_link_16);
         }
         if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageQuadriModelSharedInactive))
         {
            BaseSvgImageHelper lHelper = BaseSvgImageHelper.Create();
            ExplorerViewNodeBase.Images.Add(ImageQuadriModelSharedInactive, lHelper.ConvertSvgToBitmap_FromResource("ExplorerBinderDataSetCloud_inactive_svg", ConfigurationResources.ExplorerBinderDataSetCloud_inactive_svg, ExplorerViewNodeBase.s_ImageSize.Width, ExplorerViewNodeBase.s_ImageSize.Height));
         }
         // Called once after all four checks, even when nothing was added.
         ExplorerViewNodeBase.NotifyImageAdded();

         RegisterActions();
      }

      public QuadriSubModel SubModel
      {
         get { return (QuadriSubModel)Tag; }
      }

      public override string DisplayText
      {
          get
          { 
             return SubModel.Name;
          }
      }

      private string GetActiveText()
      {
         if (IsActive)
            return Resources.Active;
         return String.Empty;
      }

      public override int HashCode
      {
         get
         {
            // Derived from the sub-model, so two nodes for the same sub-model return the same
            // value.
            return SubModel.GetHashCode();
         }
      }

      public override bool AutoExpand
      {
         get
         {
            return true;
         }
      }
      
      public override bool IsPartOfActiveModel
      {
         get
         {
            // Compares the model objects directly, whereas the selection node compares model ids.
            return SubModel.Model == ApplicationBase.DataManager.ActiveModel;
         }
      }

      public override ChildSortType ChildrenSortType
      {
         get
         {
            return ChildSortType.SortKey;
         }
      }
      
      public override BindingList<ExplorerViewNodeBase> GetChildren()
      {
         // Built on the first call; later calls return the same list.
         if (this.m_Children == null)
         {
            m_Children = new BindingList<ExplorerViewNodeBase>();
            GenerateChildren();
         }
         return m_Children;
      }

      public override void RefreshChildren()
      {
         // If children were never built, there is nothing to refresh; the first GetChildren call
         // builds them.
         if (this.m_Children == null) return;

         foreach (ExplorerViewNodeBase lNode in m_Children)
         {
            // Each node is passed to base.RemoveChild before the list is cleared and regenerated
            // from the current view settings.
            base.RemoveChild(lNode);
         }
         this.m_Children.Clear();
         GenerateChildren();
         // Once the rebuild is done the children are no longer dirty, and the cached count is
         // dropped.
         HasDirtyChildren = false;
         InvalidateInstanceCount();
      }
      
      private void GenerateChildren()
      {
         // View settings are read only while children are generated, so a setting change takes
         // effect only after a rebuild.
         if (Owner.ViewSettings.ShowFeatures)
         {
            // Selects all features of the model, restricted to this sub-model by its GUID and
            // model id.
            QuadriSubModelQuery lQuery = new QuadriSubModelQuery(new QuadriFeatureQuery(SubModel.Model.ModelId) { SelectAll = true }, SubModel.GUID, SubModel.Model.ModelId);
            featuresNode = new FeaturesNode(lQuery, this.Owner);
            m_Children.Add(featuresNode);
         }
       
         if (Owner.ViewSettings.ShowNetElements)
         {
            QuadriNetElementQuery lNetQuery = new QuadriNetElementQuery(SubModel.Model.ModelId);
            lNetQuery.SelectAll = true;
            // Net elements use the same wrapping: a select-all query restricted to this sub-model.
            QuadriSubModelQuery GeoQuery = new QuadriSubModelQuery(lNetQuery, SubModel.GUID, SubModel.Model.ModelId);
            NetElementsNode lNetNode = new NetElementsNode(GeoQuery, this.Owner);
            m_Children.Add(lNetNode);
         }
         
      }

      /// <summary>
      /// Gets the Features node for this QuadriSubModel
      /// </summary>
      public FeaturesNode FeaturesNode
      {
         get { return featuresNode; }
      }

      public override string ToolTip
      {
         get
         {
            // The tooltip text ends with a line break.
            return Resources.QuadriModelNodeToolTipQuadriModel + Environment.NewLine;
         }
      }
      private static void RegisterActions()
      {
         Type t = typeof(QuadriSubModelNode);
         RegisterActionId(t, "-", false, false); //Seperator
         RegisterActionId(t, ActionIdWindow3D, false, true);                 // 3D View
         RegisterActionId(t, ActionIdWindow2D, false, true);                 // 2D View
      }
      public override string ImageKey
      {
         get
         {
            // Any category not handled below keeps the normal model icon.
            string imageName = QuadriSubModelNode.ImageQuadriModel;
            switch (SubModel.Model.Category)
            {
               case QuadriModelCategory.Normal:
                  imageName = QuadriSubModelNode.ImageQuadriModel;
                  break;
               case QuadriModelCategory.Server:
                  IModel lActiveModel = ApplicationBase.DataManager.ActiveModel;
                  // A server model shows the shared icon while it is the active model and the
                  // inactive icon otherwise.
                  imageName = lActiveModel == SubModel.Model ? QuadriSubModelNode.ImageQuadriModelShared :
                     QuadriSubModelNode.ImageQuadriModelSharedInactive;
                  break;
               case QuadriModelCategory.Reference:
                  imageName = QuadriSubModelNode.ImageQuadriModelReference;
                  break;
            }
            return imageName;
         }
      }
   }
}
