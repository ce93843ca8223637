using System;
using System.Collections.Generic;
using Cyvovo.Core.Model;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Search matching for task folders and task definitions. An empty search string matches
   /// everything.
   /// </summary>
   public class FilterHelper
   {
      /// <summary>
      /// Matches when the folder text contains the search string, ignoring case, or when any sub
      /// task type matches through recursion. A null search string throws here.
      /// </summary>
      public static bool MatchesSearchString(ITaskFolder taskFolder, string StringToSearchFor)
      {
         //Is the ModelName or the taskfolder equal match string, if so return true
         if (taskFolder.ToString().ToLower().Contains(StringToSearchFor.ToLower()))
            return true;

         bool anyMatch = false;
         // ForEachSubTaskType offers no early exit, so every sub type is visited even after a
         // match.
         taskFolder.ForEachSubTaskType(ttype =>
         {
            if (MatchesSearchString(ttype, StringToSearchFor))
               anyMatch = true;
         });

         return anyMatch;
      }

      private static bool IsPartOfActiveModel(QuadriTaskDefinition td)
      {
         return (td.Model == ApplicationBase.DataManager.ActiveModel);
      }

      /// <summary>
      /// An empty or null search string returns true, which means no filtering. With text, only
      /// tasks in the active model can match. Result features are searched only when they are shown
      /// and the filter is not limited to tasks.
      /// </summary>
      public static bool MatchesSearchString(QuadriTaskDefinition tdNode, string StringToSearchFor)
      {
         if (string.IsNullOrEmpty(StringToSearchFor) == false)
         {
            if (!IsPartOfActiveModel(tdNode))
               return false;

            //Does the name of the task match the string, if so return true
            if (tdNode.ToString().ToLower().Contains(StringToSearchFor.ToLower()))
               return true;

            //Does the taskfolder containt any subNodes that matchs the string
            if ((tdNode is ITaskFolder) && (MatchesSearchString(tdNode as ITaskFolder, StringToSearchFor)))
               return true;

            //if ShowResultFeatures is unchecked there is no need to check the result
            // Also if only see Task so result will not be displayed
            if (ModelExplorerView.ShowResultFeaturesFromTasks && !ModelExplorerView.FilterOnlyOnTasks)
            {
               //If matches the case where no taskExecution exist so result is not displayed
               if (tdNode.LastExecution == null || tdNode.LastExecution.ResultQuery == null)
                  return false;

               //if resultquery exist return results that contains in the result
               QuadriFeatureQuery query = tdNode.LastExecution.ResultQuery;

               if (query != null)
               {
                  // The result query is run in memory on every match check, so filtering a large
                  // tree re-runs all task result queries.
                  IObjectSet results = ApplicationBase.DataManager.RunQueryInMemory(query);
                  if (results is QuadriFeatureSet)
                  {
                     // A feature type matches only if the results contain features of that type
                     // and its name contains the search string.
                     Dictionary<int, List<int>> featureIdsByTypeList = (results as QuadriFeatureSet).GetFeatureIdsByTypeList();
                     QuadriModel model = (QuadriModel)ApplicationBase.DataManager.FindModel(((QuadriFeatureSet)results).Model.ModelId);
                     if (model != null)
                     {
                        foreach (QuadriFeatureTypeItem featureTypeItem in model.Project.FeatureTypes.Values)
                        {
                           if (featureIdsByTypeList.ContainsKey(featureTypeItem.FeatureTypeId))
                           {
                              if (featureTypeItem.ToString().IndexOf(StringToSearchFor, StringComparison.OrdinalIgnoreCase) != -1)
                                 return true;
                           }
                        }
                     }
                     //Check also the featureSet
                     for (int i = 0; i < results.Count; i++)
                     {
                        if (results.GetItem(i).ToString().IndexOf(StringToSearchFor, StringComparison.OrdinalIgnoreCase) != -1)
                           return true;
                     }
                  }
               }
            }

            return false;
         }
         return true;
      }

      /// <summary>
      /// Tries the task type's own text first, then the full task definition rules.
      /// </summary>
      private static bool MatchesSearchString(ITaskType taskType, string StringToSearchFor)
      {
         if (taskType.ToString().ToLower().Contains(StringToSearchFor.ToLower()))
            return true;

         if ((taskType is QuadriTaskDefinition) && (MatchesSearchString(taskType as QuadriTaskDefinition, StringToSearchFor)))
            return true;

         return false;
      }
   }
}
