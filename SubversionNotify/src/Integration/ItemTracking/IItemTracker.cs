namespace SubversionNotify.Integration.ItemTracking
{
    /// <summary>
    /// An item tracker: the pages of the items that a log message names
    /// </summary>
    internal interface IItemTracker
    {
        ItemTrackBase Configuration { get; }

        string GetItemSummaryText(string itemId);
    }
}
