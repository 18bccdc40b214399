/*
 * Runs as a Subversion hook: Main picks the post-commit, pre-commit or post-revprop-change handler
 * by the first argument and the argument count, and its return value is the hook's exit code. Each
 * handler reads the settings through ReadConfiguration, which keeps only the configs for this
 * repository, and asks svnlook for the changed paths. SelectApplicableRepoConfigs then chooses the
 * configs that get those paths and writes each config's RelevantCommittedFiles, state that
 * RunExecutes reads afterwards. Post-commit mails and runs commands for each applicable config,
 * pre-commit refuses a commit with a message on standard error, and post-revprop-change mails only
 * log message edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using log4net;

using SubversionNotify.Data;
using SubversionNotify.Integration;
using SubversionNotify.Integration.ItemTracking;

[assembly: log4net.Config.XmlConfigurator(Watch = false)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SubversionNotify.Tests")]

namespace SubversionNotify
{
    /// <summary>
    /// The Subversion hooks: one start per hook, as Subversion calls it
    /// </summary>
    internal class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Separate the entries of a list in the settings
        /// </summary>
        internal static readonly char[] DelimiterChars = { ',', ';' };

        /// <summary>
        /// Any other first argument or argument count prints the usage line and returns 1.
        /// </summary>
        internal static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "post-commit")
            {
                return PostCommit(args[1], args[2]);
            }
            if (args.Length == 3 && args[0] == "pre-commit")
            {
                return PreCommit(args[1], args[2]);
            }
            if (args.Length == 6 && args[0] == "post-revprop-change")
            {
                // The sixth argument, the action, is checked only as part of the count and is not
                // passed on.
                return PostRevpropChange(args[1], args[2], args[3], args[4]);
            }
            Console.Error.WriteLine("Usage: SubversionNotify.exe post-commit REPOS REV | pre-commit REPOS TXN | post-revprop-change REPOS REV USER PROPNAME ACTION");
            return 1;
        }

        /// <summary>
        /// Exits with 0 once every config has been handled; exceptions from settings, svnlook or
        /// mail are not caught here.
        /// </summary>
        private static int PostCommit(string repository, string revision)
        {
            subversionNotifyConfig cfg = ReadConfiguration(repository);
            HTMLProcessor processor = CreateHTMLProcessor(repository, revision, cfg);

            // The item sets are built before ProcessMessage because the processor takes them to
            // render the message.
            List<ItemTrackingSet> trackingSets = GetItemTrackingSets(cfg, processor.SvnLook, GetChangedPaths(processor.SvnLook, InfoType.ChangeFileList));
            CommitInfo info = processor.ProcessMessage(trackingSets);
            // This call writes RelevantCommittedFiles again, now from the processor's file
            // listing, and RunExecutes below reads those lists.
            foreach (RepoPathConfig repoConfig in SelectApplicableRepoConfigs(cfg, info.Files.FileListing))
            {
                // An excluded committer gets neither the mail nor the commands of this config,
                // while other configs still act.
                if (!ExcludesCommitter(repoConfig, info.CommitDetails.UserId))
                {
                    SendMail(cfg, repoConfig, info.EmailMessage);
                    RunExecutes(cfg, repoConfig, info, trackingSets);
                }
            }
            return 0;
        }

        /// <summary>
        /// Refuses an added file whose name differs only in case from one in the repository, and
        /// a commit that misses the requirements of a config that applies to it
        /// </summary>
        private static int PreCommit(string repository, string transaction)
        {
            subversionNotifyConfig cfg = ReadConfiguration(repository);
            SvnLookProcessor svnLook = new SvnLookProcessor(repository, transaction);
            svnLook.SvnLookPath = SvnExePath(cfg, "svnlook.exe", svnLook.SvnLookPath);

            string message;
            // The case check runs on every changed line before any config is consulted; the first
            // hit writes its message to standard error and exits with 1, which makes Subversion
            // refuse the commit.
            foreach (string changedLine in svnLook.GetSubversionInfo(InfoType.PreCommitChangeFileList).Split('\n'))
            {
                if (CaseCheck.HasCaseInsensitiveMatch(changedLine, svnLook, out message))
                {
                    Console.Error.WriteLine(message);
                    return 1;
                }
            }

            CommitDetails details = svnLook.GetPreCommitDetails();
            foreach (RepoPathConfig repoConfig in SelectApplicableRepoConfigs(cfg, GetChangedPaths(svnLook, InfoType.PreCommitChangeFileList)))
            {
                // Only configs that apply to the changed paths and do not exclude the committer
                // can demand a message; a message made only of spaces or line breaks counts as
                // missing.
                if (!ExcludesCommitter(repoConfig, details.UserId) && repoConfig.CommitRequirements != null
                    && repoConfig.CommitRequirements.RequireLogMessage && string.IsNullOrWhiteSpace(details.CommitMessage))
                {
                    Console.Error.WriteLine("A log message is required for commits to " + repoConfig.ControlledPaths);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Mails the change of a revision's log message; the old message comes on standard input
        /// </summary>
        private static int PostRevpropChange(string repository, string revision, string userId, string propertyName)
        {
            // Changes to any other revision property end the hook with 0 and send nothing.
            if (propertyName != "svn:log")
            {
                return 0;
            }
            // The old log message is read from standard input before anything else is done.
            string oldMessage = Console.In.ReadToEnd();

            subversionNotifyConfig cfg = ReadConfiguration(repository);
            HTMLProcessor processor = CreateHTMLProcessor(repository, revision, cfg);

            // The changed paths come from the revision itself, so the configs that applied at
            // commit time are chosen again.
            List<string> changedPaths = GetChangedPaths(processor.SvnLook, InfoType.ChangeFileList);
            string subject;
            string simpleMessage;
            // The message is built here from the property change; unlike PostCommit, no Execute
            // commands run for this hook.
            CommitInfo.EMailMessageData message = new CommitInfo.EMailMessageData();
            message.HtmlMessageBody = processor.ProcessPropertyChangeMessage(GetItemTrackingSets(cfg, processor.SvnLook, changedPaths), userId, oldMessage, out subject, out simpleMessage);
            message.StandardSubject = subject;
            message.TextBasedMessageBody = simpleMessage;
            foreach (RepoPathConfig repoConfig in SelectApplicableRepoConfigs(cfg, changedPaths))
            {
                if (!ExcludesCommitter(repoConfig, userId))
                {
                    SendMail(cfg, repoConfig, message);
                }
            }
            return 0;
        }

        private static HTMLProcessor CreateHTMLProcessor(string repository, string revision, subversionNotifyConfig cfg)
        {
            HTMLProcessor processor = new HTMLProcessor(repository, revision, cfg);
            // The path is set after the processor is built, so the ExePath of the settings
            // replaces the processor's default.
            processor.SvnLook.SvnLookPath = SvnExePath(cfg, "svnlook.exe", processor.SvnLook.SvnLookPath);
            return processor;
        }

        /// <summary>
        /// The paths that svnlook changed lists
        /// </summary>
        private static List<string> GetChangedPaths(SvnLookProcessor svnLook, InfoType changeList)
        {
            List<string> paths = new List<string>();
            // Lines are split on '\n' alone, so a trailing '\r' stays on the line; the Trim after
            // Substring removes it.
            foreach (string changedLine in svnLook.GetSubversionInfo(changeList).Split('\n'))
            {
                // Each line is "U   path": the change columns, then the path
                if (changedLine.Trim().Length > 4)
                {
                    // The first four characters are the change columns: "U   trunk/a.txt" gives
                    // "trunk/a.txt". Lines of four characters or fewer after trimming, such as the
                    // empty last line, are skipped.
                    paths.Add(changedLine.Substring(4).Trim());
                }
            }
            return paths;
        }

        /// <summary>
        /// One set for each ItemTracker of the configs that apply to the revision: the distinct
        /// matches of its ItemPattern in the log message
        /// </summary>
        private static List<ItemTrackingSet> GetItemTrackingSets(subversionNotifyConfig cfg, SvnLookProcessor svnLook, List<string> changedPaths)
        {
            List<ItemTrackingSet> trackingSets = new List<ItemTrackingSet>();
            // One log message serves every tracker; it is read as PostCommitLog in both the
            // post-commit and the revprop hooks.
            string logMessage = svnLook.GetSubversionInfo(InfoType.PostCommitLog);
            // Selecting the configs here also rewrites their RelevantCommittedFiles from the given
            // paths.
            foreach (RepoPathConfig repoConfig in SelectApplicableRepoConfigs(cfg, changedPaths))
            {
                if (repoConfig.ItemTrackers == null)
                {
                    continue;
                }
                foreach (ItemTrackBase trackerConfig in repoConfig.ItemTrackers)
                {
                    ItemTrackingSet trackingSet = new ItemTrackingSet();
                    trackingSet.Tracker = new ItemTracker(trackerConfig);
                    // The whole match is the item ID, and repeats keep their first place: pattern
                    // "#\d+" on "fix #12, see #12 and #7" gives "#12" then "#7". A tracker without
                    // matches still adds a set with an empty list.
                    foreach (Match match in Regex.Matches(logMessage, trackerConfig.ItemPattern))
                    {
                        if (!trackingSet.ItemIDs.Contains(match.Value))
                        {
                            trackingSet.ItemIDs.Add(match.Value);
                        }
                    }
                    trackingSets.Add(trackingSet);
                }
            }
            return trackingSets;
        }

        /// <summary>
        /// Runs each Execute of the config with the tokens of its arguments replaced; a failing
        /// command is logged and the next one runs
        /// </summary>
        private static void RunExecutes(subversionNotifyConfig cfg, RepoPathConfig repoConfig, CommitInfo info, List<ItemTrackingSet> trackingSets)
        {
            if (repoConfig.Execute == null)
            {
                return;
            }
            CommitDetails details = info.CommitDetails;
            // ControlledPaths is set to this config's value before any token is replaced, since
            // each config runs its own commands.
            details.ControlledPaths = repoConfig.ControlledPaths;

            string email;
            string firstLast;
            // The directory lookup runs once per config; an empty name falls back to the user ID
            // for the User token.
            ADHelper.GetEmailAddressFromUserID(details.UserId, ref cfg, out email, out firstLast);
            // The ItemNumber token gets the IDs of every set, including sets from other configs'
            // trackers, so the same ID can appear more than once.
            List<string> itemIds = new List<string>();
            foreach (ItemTrackingSet trackingSet in trackingSets)
            {
                itemIds.AddRange(trackingSet.ItemIDs);
            }

            foreach (Execute execute in repoConfig.Execute)
            {
                // A null Arguments becomes empty. For file "trunk/src/a.cs", FilesWithPaths gives
                // "trunk/src/a.cs" and FileNames gives "a.cs"; the change type listing is trimmed
                // and its CRLF line breaks become commas.
                string arguments = (execute.Arguments ?? string.Empty)
                    .Replace(ReplacementTokens.Shared.Repository, Path.GetFileName(details.Repository))
                    .Replace(ReplacementTokens.Public.RepoPhysicalPath, details.Repository)
                    .Replace(ReplacementTokens.Shared.Revision, details.Revision)
                    .Replace(ReplacementTokens.Shared.UserID, details.UserId)
                    .Replace(ReplacementTokens.Shared.User, firstLast.Length > 0 ? firstLast : details.UserId)
                    .Replace(ReplacementTokens.Shared.Date, details.CommitDate)
                    .Replace(ReplacementTokens.Shared.CommitMessage, details.CommitMessage)
                    .Replace(ReplacementTokens.Public.ControlledPaths, details.ControlledPaths)
                    .Replace(ReplacementTokens.Public.FilesWithPaths, string.Join(",", repoConfig.RelevantCommittedFiles))
                    .Replace(ReplacementTokens.Public.FileNames, string.Join(",", repoConfig.RelevantCommittedFiles.ConvertAll(Path.GetFileName)))
                    .Replace(ReplacementTokens.Public.FilesWithPathsAndChangeType, info.Files.FileListingWithChangeType.Trim().Replace("\r\n", ","))
                    .Replace(ReplacementTokens.Public.ItemNumber, string.Join(",", itemIds));
                // A command that cannot start is logged and the loop goes on; a nonzero exit code
                // is only logged with the command's output.
                try
                {
                    ProcessHelper process = new ProcessHelper();
                    int exitCode = process.ExecuteProcess(execute.Command, arguments);
                    log.Info("Execute " + execute.Command + " " + arguments + " exited with " + exitCode + "\r\n" + process.Output + process.Error);
                }
                catch (Exception ex)
                {
                    log.Error("Execute " + execute.Command + " " + arguments + " failed", ex);
                }
            }
        }

        /// <summary>
        /// Reads SubversionNotify.cfg, else SubversionNotify.xml, from the program's folder, and
        /// drops the RepoPathConfigs that name only other repositories
        /// </summary>
        internal static subversionNotifyConfig ReadConfiguration(string repository)
        {
            // The settings are looked up beside the program's assembly, not in the current folder.
            string baseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string cfgLocation = Path.Combine(baseFolder, "SubversionNotify.cfg");
            // SubversionNotify.cfg wins when both files exist; if neither exists, opening the .xml
            // file throws and the hook fails.
            if (!File.Exists(cfgLocation))
            {
                cfgLocation = Path.Combine(baseFolder, "SubversionNotify.xml");
            }

            subversionNotifyConfig cfg;
            using (StreamReader reader = File.OpenText(cfgLocation))
            {
                cfg = (subversionNotifyConfig)new XmlSerializer(typeof(subversionNotifyConfig)).Deserialize(reader);
            }
            // The repository name is the last segment of the path: "D:\svn\proj" gives "proj".
            string repositoryName = Path.GetFileName(repository);
            // A config with no controlled repositories applies to every repository.
            cfg.RepoPathConfig = Array.FindAll(cfg.RepoPathConfig, repoConfig =>
                repoConfig.ControlledReposCollection.Count == 0 || repoConfig.ControlledReposCollection.Contains(repositoryName));
            return cfg;
        }

        /// <summary>
        /// The path of svn.exe or svnlook.exe in the folder that SVNConfig ExePath names
        /// </summary>
        internal static string SvnExePath(subversionNotifyConfig cfg, string exeName, string defaultPath)
        {
            if (cfg == null || cfg.SVNConfig == null || string.IsNullOrEmpty(cfg.SVNConfig.ExePath))
            {
                // Without settings or an ExePath, the caller's default path stays in use.
                return defaultPath;
            }
            return Path.Combine(cfg.SVNConfig.ExePath, exeName);
        }

        /// <summary>
        /// The configs that get the committed files: a file goes to the configs whose controlled
        /// path it starts with; among those in the precedence filter, only to the ones with the
        /// longest such path. Each config's RelevantCommittedFiles is set to its files.
        /// </summary>
        internal static List<RepoPathConfig> SelectApplicableRepoConfigs(subversionNotifyConfig cfg, List<string> files)
        {
            foreach (RepoPathConfig repoConfig in cfg.RepoPathConfig)
            {
                // The lists are replaced on every call, so an earlier selection in the same run
                // leaves nothing behind.
                repoConfig.RelevantCommittedFiles = new List<string>();
            }
            foreach (string file in files)
            {
                // Stays -1 when no config inside the precedence filter matches the file.
                int longestMatch = -1;
                foreach (RepoPathConfig repoConfig in cfg.RepoPathConfig)
                {
                    if (!repoConfig.ExcludeFromPrecedenceFilter)
                    {
                        longestMatch = Math.Max(longestMatch, LongestMatch(repoConfig, file));
                    }
                }
                foreach (RepoPathConfig repoConfig in cfg.RepoPathConfig)
                {
                    int match = LongestMatch(repoConfig, file);
                    // With config A on "/trunk" and B on "/trunk/web", file "trunk/web/x.js"
                    // matches A at 5 and B at 9, so only B gets it; "trunk/lib/y.cs" matches only
                    // A at 5. A config excluded from the filter gets every file it matches.
                    if (match > -1 && (repoConfig.ExcludeFromPrecedenceFilter || match == longestMatch))
                    {
                        repoConfig.RelevantCommittedFiles.Add(file);
                    }
                }
            }
            // Only configs that got at least one file are returned, in the order of the settings
            // file.
            return new List<RepoPathConfig>(Array.FindAll(cfg.RepoPathConfig, repoConfig => repoConfig.RelevantCommittedFiles.Count > 0));
        }

        /// <summary>
        /// The length of the longest controlled path that the file starts with, else -1
        /// </summary>
        private static int LongestMatch(RepoPathConfig repoConfig, string file)
        {
            int longest = -1;
            foreach (string controlledPath in repoConfig.ControlledPathCollection)
            {
                // svnlook paths have no leading slash, so it is removed from the controlled path
                // before the case-sensitive prefix test; a controlled path of "/" becomes empty
                // and matches any file at length 0.
                string path = controlledPath.TrimStart('/');
                if (file.StartsWith(path) && path.Length > longest)
                {
                    longest = path.Length;
                }
            }
            return longest;
        }

        private static bool ExcludesCommitter(RepoPathConfig repoConfig, string userId)
        {
            // User IDs are compared without regard to case; a config without exclusions excludes
            // nobody.
            return repoConfig.CommitterExclusions != null && Array.Exists(repoConfig.CommitterExclusions,
                exclude => string.Equals(exclude.UserId, userId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Mails the message to the config's MailTo addresses: the text body, with the HTML as its
        /// alternative
        /// </summary>
        private static void SendMail(subversionNotifyConfig cfg, RepoPathConfig repoConfig, CommitInfo.EMailMessageData message)
        {
            // Without a mail server or any MailTo address the method returns quietly and sends
            // nothing.
            if (cfg.MailServer == null || repoConfig.MailTo == null || repoConfig.MailTo.Length == 0)
            {
                return;
            }
            using (MailMessage mail = new MailMessage())
            {
                mail.From = new MailAddress(cfg.MailServer.From);
                foreach (MailTo mailTo in repoConfig.MailTo)
                {
                    mail.To.Add(mailTo.Address);
                }
                mail.Subject = message.StandardSubject;
                mail.SubjectEncoding = Encoding.UTF8;
                mail.Body = message.TextBasedMessageBody;
                mail.BodyEncoding = Encoding.UTF8;
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(message.HtmlMessageBody, Encoding.UTF8, "text/html"));

                // The port is 25 when the settings give none, as set by the MailServer
                // constructor.
                SmtpClient client = new SmtpClient(cfg.MailServer.Name, cfg.MailServer.Port);
                try
                {
                    client.Send(mail);
                }
                catch (SmtpException ex) when (ex.StatusCode == SmtpStatusCode.ExceededStorageAllocation)
                {
                    SendZipped(client, mail, message);
                }
                log.Info("Mailed '" + message.StandardSubject + "' to " + mail.To);
            }
        }

        /// <summary>
        /// Sends the text body with the HTML page zipped, when the server refuses the whole message
        /// as too large
        /// </summary>
        private static void SendZipped(SmtpClient client, MailMessage mail, CommitInfo.EMailMessageData message)
        {
            message.MessageExceedsLimit = true;
            // A new GUID names the files in the temp folder, so hook runs at the same time do not
            // share a file.
            string htmlFile = Path.Combine(Path.GetTempPath(), "SubversionNotify-" + Guid.NewGuid().ToString("N") + ".html");
            message.ZipFileName = Path.ChangeExtension(htmlFile, ".zip");
            try
            {
                File.WriteAllText(htmlFile, message.HtmlMessageBody);
                ZipHelper.CreateZipPackage(new string[] { htmlFile }, string.Empty, message.ZipFileName, false);
                // The HTML view is removed so that the retry carries only the text body and the
                // zipped page.
                mail.AlternateViews.Clear();
                // The attachment is disposed before the finally block runs, which closes its hold
                // on the zip file so that it can be deleted.
                using (Attachment zip = new Attachment(message.ZipFileName, "application/zip"))
                {
                    mail.Attachments.Add(zip);
                    client.Send(mail);
                }
            }
            finally
            {
                // Both temporary files are deleted whether or not the second send succeeds.
                File.Delete(htmlFile);
                File.Delete(message.ZipFileName);
            }
        }
    }
}
