namespace SubversionNotify
{
    /// <summary>
    /// The ItemTracker settings read back as ItemTrackBase
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubversionNotify.Integration.ItemTracking.ItemTrackBase))]
    public partial class RepoPathConfig
    {
    }
}
