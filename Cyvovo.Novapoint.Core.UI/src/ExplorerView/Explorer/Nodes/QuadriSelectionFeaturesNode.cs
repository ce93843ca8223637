/*
 * A tree node that shows the results of a Quadri selection, with one child node per feature type
 * found in the selection. The first GetChildren call runs the selection as an in-memory query,
 * groups the returned features by type, and keeps the resulting list in m_Children for every later
 * call. The Counter value is cached in m_CurrentInstanceCount. InvalidateInstanceCount resets it
 * to the -1 sentinel, and AddChild calls that reset, so the next read runs the query again. The
 * static constructor registers the node's window actions once for the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Cyvovo.Core.Selection;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;
using Cyvovo.Core.Application;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
   public class QuadriSelectionFeaturesNode : ExplorerViewNodeBase
   {
      /// <summary>
      /// Sentinel meaning the count must be recomputed on the next Counter read.
      /// </summary>
      private const int UnknownInstanceCount = -1;
      private int m_CurrentInstanceCount = UnknownInstanceCount;
      /// <summary>
      /// Task these results belong to; it drives the sort key, the expansion filter and the task
      /// handed to each child node.
      /// </summary>
      private QuadriTaskDefinition m_TaskDefinition = null;
      /// <summary>
      /// Holds the query result from the first GetChildren call and stays null until then.
      /// </summary>
      private QuadriFeatureSet m_featureSet = null;
      
      private string m_DisplayText = String.Empty;
      /// <summary>
      /// Tag is expected to be a QuadriSelection because the QuadriSelection property casts it; the
      /// display text is fixed at construction.
      /// </summary>
      public QuadriSelectionFeaturesNode(object tag, TreeListBase owner, QuadriTaskDefinition parentTask, string text) : base(tag, owner)
      {
         m_DisplayText = text;
         m_TaskDefinition = parentTask;
      }
      /// <summary>
      /// A static constructor runs once per type before first use, so the actions are registered
      /// once for all instances.
      /// </summary>
      static QuadriSelectionFeaturesNode()
      {
         RegisterActions();
      }

      private static void RegisterActions()
      {
         Type t = typeof(QuadriSelectionFeaturesNode);
         RegisterActionId(t, ActionIdWindow3D, false, true); 
         RegisterActionId(t, ActionIdWindow2D, false, true); 
         RegisterActionId(t, ActionIdWindowHTMLReport, false, true); 
      }

      /// <summary>
      /// Gets the Quadri selection
      /// </summary>
      public QuadriSelection QuadriSelection
      {
         // A null Tag yields null, which GetChildren and GetInstanceCount check for; a Tag of
         // another type throws InvalidCastException.
         get { return (QuadriSelection)Tag; }
      }
      public override string DisplayText
      {
         get { return m_DisplayText; }
      }
      public override ChildSortType ChildrenSortType
      {
         get
         {
            return ChildSortType.Text;
         }
      }

      public override int SortKey
      {
         get
         {
            // Tasks whose type tag is in m_IfcTaskTypes return 2 and all others return 1, which
            // separates the two groups among their siblings.
            if (m_IfcTaskTypes.Contains(m_TaskDefinition.TaskTypeTag))
               return 2;
            else
               return 1;            
         }
      }

      
      public override bool IsPartOfActiveModel
      {
         get
         {
            return QuadriSelection.ModelId == ApplicationBase.DataManager.ActiveModel.ModelId;
         }
      }
      public override BindingList<ExplorerViewNodeBase> GetChildren()
      {
         // The list is built only once; every later call returns the same list without running the
         // query again.
         if (m_Children == null)
         {
            m_Children = new BindingList<ExplorerViewNodeBase>();
            // A null selection leaves an empty list in place, so this node never runs the query
            // afterwards.
            if (QuadriSelection == null) return m_Children;

            // returns the local catched result, aviod to re-run queries every time a click is perfomred
            m_featureSet = (QuadriFeatureSet)ApplicationBase.DataManager.RunQueryInMemory(QuadriSelection);
            if (m_featureSet != null)
            {
               // Groups are keyed by feature type. For example, features A (Pipe), B (Well) and C
               // (Pipe) give two groups: Pipe {A, C} and Well {B}.
               Dictionary<QuadriFeatureTypeItem, QuadriFeatureSet> lFeatureTypeAndFeatures = new Dictionary<QuadriFeatureTypeItem, QuadriFeatureSet>();
               for (int i = 0; i < m_featureSet.Count; i++)
               {
                  QuadriFeatureItem featureItem = m_featureSet.GetItem(i);
                  // Unit features are left out of the grouping, so no child node is made for a
                  // unit type.
                  if (featureItem.FeatureType.Category != QuadriFeatureTypeCategory.Unit)
                  {
                     if (!lFeatureTypeAndFeatures.ContainsKey(featureItem.FeatureType))
                     {
                        // The first feature of a type creates a new empty set from the same
                        // project; later features of that type are added to it.
                        QuadriFeatureSet lFeatureSet = m_featureSet.Project.GetEmptyFeatureSet();
                        lFeatureSet.AddItem(featureItem);
                        lFeatureTypeAndFeatures.Add(featureItem.FeatureType, lFeatureSet);
                     }
                     else
                     {
                        lFeatureTypeAndFeatures[featureItem.FeatureType].AddItem(featureItem);
                     }
                  }
               }

               // If every feature was of a unit type, no child nodes are added and the list stays
               // empty.
               if (lFeatureTypeAndFeatures.Count > 0)
               {
                  foreach (QuadriFeatureTypeItem lFeatureTypeItem in lFeatureTypeAndFeatures.Keys)
                  {
                     // Each child receives its type together with only that type's features.
                     Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> lValuePair = new Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>(lFeatureTypeItem, lFeatureTypeAndFeatures[lFeatureTypeItem]);
                     QuadriResultFeatureTypeNode lNode = new QuadriResultFeatureTypeNode(m_TaskDefinition, lValuePair, this.Owner);
                     if(!m_Children.Contains(lNode))
                        m_Children.Add(lNode);
                  }
               }
            }
         }
         return m_Children;
      }
      
      public override void AddChild(object newItem)
      {
         // Items that are not feature types are ignored without notice.
         QuadriFeatureTypeItem lFeatureTypeItem = newItem as QuadriFeatureTypeItem;
         if (lFeatureTypeItem != null)
         {
            // Unit types are ignored here too, so added children match the grouping in
            // GetChildren.
            if (lFeatureTypeItem.Category == QuadriFeatureTypeCategory.Unit) return;

            // Unlike the nodes built in GetChildren, this node wraps only the type item and has no
            // feature set.
            QuadriFeatureTypeNode lNode = new QuadriFeatureTypeNode(newItem, this.Owner);
            m_Children.Add(lNode);
            // The child set has changed, so the cached count is dropped.
            InvalidateInstanceCount();
         }
      }
      public override int? Counter
      {
         get
         {
            if (m_CurrentInstanceCount == UnknownInstanceCount)
            {
               // Computed lazily and cached until it is invalidated.
               m_CurrentInstanceCount = GetInstanceCount();
            }
            return m_CurrentInstanceCount;
         }
      }

      private int GetInstanceCount()
      {
         if (QuadriSelection != null)
         {
            // Runs the same in-memory query as GetChildren; a missing selection or a result that
            // is not a QuadriFeatureSet gives 0.
            IObjectSet lResultSet = ApplicationBase.DataManager.RunQueryInMemory(QuadriSelection);
            QuadriFeatureSet lSet = lResultSet as QuadriFeatureSet;
            if (lSet != null)
            {
               // Proxy features are left out of the count unless developer info is shown, in which
               // case every item counts.
               if (!Novapoint.ShowDeveloperInfo)
                  return lSet.GetNumberOfNonProxyFeatures();
               return lSet.Count;
            }
         }
         return 0;
      }

      public override bool ShouldExpand(TreeListNodeFilter filter)
      {
         // Expands only when the filter includes task results and lists this task's type id.
         return (filter.IncludeTaskResults && filter.TaskResults.Contains(m_TaskDefinition.TaskTypeID));
      }
      public override void InvalidateInstanceCount()
      {
         m_CurrentInstanceCount = UnknownInstanceCount;
      }

      public override string ToolTip
      {
         get
         {
            return string.Empty;
         }
      }
   }
}
