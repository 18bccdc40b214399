using System.Collections.Generic;

namespace SubversionNotify.Integration.ItemTracking
{
    /// <summary>
    /// The items of one log message that one tracker knows
    /// </summary>
    internal class ItemTrackingSet
    {
        public IItemTracker Tracker
        {
            get { return tracker; }
            set { tracker = value; }
        }

        public List<string> ItemIDs
        {
            get { return itemIDs; }
            set { itemIDs = value; }
        }

        private IItemTracker tracker = null;
        private List<string> itemIDs = new List<string>();
    }
}
