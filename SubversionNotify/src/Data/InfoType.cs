namespace SubversionNotify.Data
{
    /// <summary>
    /// The information fetched with svnlook.exe (SvnLookProcessor) and the actions run
    /// with svn.exe (SvnProcessor).
    /// </summary>
    internal enum InfoType
    {
        ChangeFileList,
        PreCommitChangeFileList,
        Header,
        UnifiedDiff,
        PreCommitLog,
        PostCommitLog,
        PreCommitDirectoriesChanged,
        PreCommitInfo,
        Tree,
        Checkout,
        Export
    }
}
