/*
 * Sends project browser events to ADP analytics under component Rvt.ProjectBrowser with type
 * waypoint. Each method builds a string dictionary, either by hand or through the event args'
 * ToAdpDataset, and passes it to the inherited collectData with 0 as the second argument.
 */
using Autodesk.UI.Windows.WebOnDesktop;
using Autodesk.UI.Windows.WebOnDesktop.Controls;
using System.Collections.Generic;
using UserInterfaceUtility.Framework.ADP;

namespace ProjectBrowser
{
    public sealed class ProjectBrowserAdpAnalytics : DataAnalytics<ProjectBrowserAdpAnalytics>
    {
        /// <summary>
        /// The key under which CollectSearchData records the raw search string.
        /// </summary>
        private const string att_searchKeyword = "Rvt.Attr.SearchKeyword";

        protected override string ComponentName => "Rvt.ProjectBrowser";

        protected override string ComponentType => "waypoint";

        public void CollectSearchData(string searchString)
        {
            IDictionary<string, string> dataset = new Dictionary<string, string>();
            dataset[att_searchKeyword] = searchString;
            collectData(dataset, 0L);
        }

        public void collectBrowserInitializationResult(IsBrowerInitializedChangedEventArgs args)
        {
            collectData(args.ToAdpDataset(), 0L);
        }

        public void collectBrowserInitializationResult(BrowserInitializationFailedArgs args)
        {
            collectData(args.ToAdpDataset(), 0L);
        }

        /// <summary>
        /// Records one caller-chosen key and value as a dataset of its own.
        /// </summary>
        public void collectBrowserInformation(string key, string value)
        {
            IDictionary<string, string> dataset = new Dictionary<string, string>();
            dataset[key] = value;
            collectData(dataset, 0L);
        }
    }
}
