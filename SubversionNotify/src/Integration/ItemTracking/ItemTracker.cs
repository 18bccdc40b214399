using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using log4net;

namespace SubversionNotify.Integration.ItemTracking
{
    /// <summary>
    /// The tracker of one ItemTracker setting: an item's summary is the title of its page
    /// </summary>
    internal class ItemTracker : IItemTracker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ItemTracker));
        private readonly ItemTrackBase configuration;

        public ItemTracker(ItemTrackBase configuration)
        {
            this.configuration = configuration;
        }

        public ItemTrackBase Configuration
        {
            get { return configuration; }
        }

        /// <summary>
        /// The title of the page at ItemLinkURL for the item; empty when the URL names no item
        /// or the page cannot be read
        /// </summary>
        public string GetItemSummaryText(string itemId)
        {
            if (configuration.ItemLinkURL == null || configuration.ItemLinkURL.IndexOf("{0}") < 0)
            {
                log.Info("ItemLinkURL '" + configuration.ItemLinkURL + "' has no {0}; no summary for " + itemId);
                return string.Empty;
            }
            string url = String.Format(configuration.ItemLinkURL, itemId);
            try
            {
                using (WebClient client = new WebClient())
                {
                    Match title = Regex.Match(client.DownloadString(url), "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return title.Success ? HttpUtility.HtmlDecode(title.Groups[1].Value.Trim()) : string.Empty;
                }
            }
            catch (Exception ex)
            {
                log.Error("Unable to read the summary of " + itemId + " from " + url, ex);
                return string.Empty;
            }
        }
    }
}
