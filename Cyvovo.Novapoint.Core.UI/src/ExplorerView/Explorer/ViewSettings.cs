/*
 * Plain options record for the explorer view; every switch starts off false.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer
{
    public class ViewSettings
    {
        public bool ShowFeatures = false;
        public bool ShowNetElements = false;
        public bool ShowAssociationsBetweenFeatures = false;
        public bool ShowResultFeaturesForTasks = false;
        public bool FilterOnlyOnTasks = false;
    }
}
