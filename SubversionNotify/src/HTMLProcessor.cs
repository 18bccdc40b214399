/*
 * Builds the HTML email body and plain-text summary for a single Subversion revision from three
 * queries made through SvnLookProcessor: the header (author, date, log message), the changed-file
 * list and the unified diff. ProcessMessage runs ChangeFileHTML, then GetInfoHeader, then
 * DiffFilesHTML, and places their fragments into embedded resource templates by replacing #token#
 * markers before returning a CommitInfo. ProcessPropertyChangeMessage reuses the same pieces to
 * report an edited log message. GetInfoHeader also fills the userId and messageSubject fields, so
 * it must run before ProcessMessage copies them out. Tracked item IDs in log messages are
 * rewritten as links after HTML encoding, so the link markup itself stays unencoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Web;

using log4net;

using SubversionNotify.Integration.ItemTracking;
using SubversionNotify.Integration;
using SubversionNotify.Data;
using System.Text.RegularExpressions;

namespace SubversionNotify
{
    class HTMLProcessor
    {
        #region Properties and Attributes
		private static readonly ILog log = LogManager.GetLogger(typeof(HTMLProcessor));
		private string repositoryPath = String.Empty;
		/// <summary>
		/// Last segment of the repository path, used in page titles, the header template and the
		/// plain-text header.
		/// </summary>
		private string repositoryName = string.Empty;
		private string revision = string.Empty;
		/// <summary>
		/// Set only by GetInfoHeader; empty until that method has run.
		/// </summary>
		private string messageSubject = string.Empty;
		/// <summary>
		/// Trimmed first header line without the directory lookup decoration; set only by
		/// GetInfoHeader.
		/// </summary>
		private string userId = string.Empty;

		/// <summary>
		/// The processor is created in the constructor for one repository and revision; replacing
		/// it changes the source of every header, file-list and diff query.
		/// </summary>
		internal SvnLookProcessor SvnLook
		{
			get { return svnLook; }
			set { svnLook = value; }
		}
		/// <summary>
		/// The setter changes only repositoryPath; repositoryName and svnLook keep the values
		/// derived in the constructor.
		/// </summary>
		public string PhysicalRepositoryPath
		{
			get { return this.repositoryPath; }
			set { this.repositoryPath = value; }
		}
		/// <summary>
		/// The setter changes only the stored string; svnLook stays bound to the revision given to
		/// the constructor.
		/// </summary>
		public string Revision
		{
			get { return this.revision; }
			set { this.revision = value; }
		}
        /// <summary>
        /// {0} receives either HTML-encoded message text with item links or a configured default
        /// message inserted as is.
        /// </summary>
        public const string logMessageTemplate = "<h3>Log Message</h3><DIV class=\"message\">{0}</div>";

		private SvnLookProcessor svnLook;
		private subversionNotifyConfig cfg = null;

        /// <summary>
        /// Fragments used by BuildFileDiff; each #name# marker is swapped for HTML-encoded diff
        /// text or a file description.
        /// </summary>
        const string deleteLine = "<del>#line#</del>";
		const string addLine = "<ins>#line#</ins>";
		const string linesIndex = "<span class=\"lines\">#index#</span>";
		const string fileDesc = "<h4>#fileDesc#</h4>";
		const string prePostVersion = "<span class=\"info\">#prePost#</span>";

		// Setting the DTD type to XHTML 1.1 to allow inlines CSS
		private string documentType = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" dir=\"ltr\">";
        #endregion
        /// <summary>
        /// Simple class to handle processing log and commit information for a repository
        /// </summary>
        /// <param name="repository">Physical path to repo</param>
        /// <param name="revision">Revision Number</param>
		public HTMLProcessor(string repository, string revision, subversionNotifyConfig cfg)
		{
			this.repositoryPath = repository;
			// Path.GetFileName returns the text after the last separator, so "C:\repos\proj" gives
			// "proj" and a path ending in a separator gives an empty name.
			this.repositoryName = Path.GetFileName(repository);
			this.revision = revision;
			this.cfg = cfg;
			this.svnLook = new SvnLookProcessor(repository, revision);
		}

		/// <summary>
		/// Collects commit details, the file lists, the subject, the user and both message bodies
		/// into one CommitInfo, querying svnlook for the header, file list and diff.
		/// </summary>
		public CommitInfo ProcessMessage(List<ItemTrackingSet> trackedItems)
		{
			CommitInfo info = new CommitInfo();

			info.CommitDetails.Repository = this.repositoryPath;
			info.CommitDetails.Revision = this.revision;
			string simpleFileList;

			List<string> fileList;
			// Must run before GetInfoHeader because fileList is used there to select the
			// applicable repository configurations.
			string changedFiles = ChangeFileHTML(out simpleFileList, out fileList);
			info.Files.FileListing = fileList;
            // FileListing refers to the same list object as fileList, so removing directory
            // entries (paths ending in "/") here also removes them from the list passed to
            // GetInfoHeader below.
            info.Files.FileListing.RemoveAll(new Predicate<string>(RemoveFolderListings));
			info.Files.FileListingWithChangeType = simpleFileList;

            string commitMessage;
			string htmlCommitmessage;
            string textCommitMessage;
			string commitDate;

			string headerInfo = GetInfoHeader(trackedItems, fileList, out commitMessage, out htmlCommitmessage, out textCommitMessage, out commitDate);
		    info.CommitDetails.SimpleSvnInfoMessage = commitMessage;
			info.CommitDetails.CommitMessage = textCommitMessage;
			info.EmailMessage.HtmlCommitMessage = htmlCommitmessage;
			info.CommitDetails.CommitDate = commitDate;
			
			// Begin HTML
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(documentType);
			sb.AppendLine("<head>");
			sb.AppendLine("<title>");
			sb.AppendLine(this.repositoryName + " Revision: " + this.revision);
			sb.AppendLine("</title>");
			sb.AppendLine("<style type=\"text/css\">");
			sb.AppendLine(GetFromResources("SubversionNotify.FormatTemplates.Default.css"));
            sb.AppendLine("</style>");
			sb.AppendLine("</head>");
			sb.AppendLine("<body>");
			sb.AppendLine(headerInfo);

			// The replace runs over the whole builder, which now holds only the head and header,
			// so a #fileList# marker in the header receives the changed-files HTML; the diff
			// appended afterwards is not affected.
			sb.Replace("#fileList#", changedFiles);

			sb.AppendLine("<div id=\"patch\"><h3>Diff</h3>\r\n");
			sb.AppendLine(DiffFilesHTML());
			sb.AppendLine("</div>");
			// Local time of generation, not the commit time, which is carried separately in
			// CommitDate.
			sb.AppendLine("<div class=\"toplink\"><br />Email Generated: " + DateTime.Now.ToString() + "</div>");
			sb.AppendLine("<div class=\"createdby\"><br /><a href=\"http://www.SubversionNotify.example\">" + Assembly.GetExecutingAssembly().GetName().Name + " v" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</a></div>\r\n");
			sb.AppendLine("</body></html>");
			// Both values were stored as fields by the GetInfoHeader call above.
			info.EmailMessage.StandardSubject = this.messageSubject;
			info.CommitDetails.UserId = this.userId;
			// The plain-text body is the repository and revision lines plus the raw header,
			// followed by the Added/Modified/Deleted list.
			info.EmailMessage.TextBasedMessageBody = SvnLookUnicodeConverter.Convert(commitMessage + "\r\n\r\n" + simpleFileList);

			info.EmailMessage.HtmlMessageBody = SvnLookUnicodeConverter.Convert(sb.ToString());
			
			return info;
		}
		/// <summary>
		/// Returns an HTML page showing the new and old log messages for the revision; subject and
		/// simpleMessage return the matching subject line and plain-text body.
		/// </summary>
		public string ProcessPropertyChangeMessage(List<ItemTrackingSet> trackingSet, string userId, string oldMessage, out string subject, out string simpleMessage)
		{
			string commitMessage;
            string htmlCommitMessage;
			string textCommitMessage;
			string commitDate;

            string simpleFileList;
            List<string> fileList;
            string changedFiles = ChangeFileHTML(out simpleFileList, out fileList);

            // The directory lookup runs only when a configuration with a mail server exists; it
            // appends " (First Last email)" to the user ID if either value is found.
            if (cfg!=null && cfg.MailServer != null)
            {
                string email;
                string firstLast;
                ADHelper.GetEmailAddressFromUserID(userId, ref this.cfg, out email, out firstLast);
                if (email.Length > 0 || firstLast.Length > 0)
                {
                    userId = userId + " (" + firstLast + " " + email + ")";
                }
            }
			string headerInfo = GetInfoHeader(trackingSet, fileList, out commitMessage, out htmlCommitMessage, out textCommitMessage, out commitDate);

			// The old message is HTML-encoded before item IDs are replaced with links, so the
			// anchor tags added afterwards are not escaped.
			StringBuilder linkedOldMessage = new StringBuilder(HttpUtility.HtmlEncode(oldMessage));
			List<RepoPathConfig> repoConfigs = Program.SelectApplicableRepoConfigs(this.cfg, fileList);
			ConvertTrackedItemNumbersToLinks(ref linkedOldMessage, trackingSet);

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(documentType);
			sb.AppendLine("<head>");
			sb.AppendLine("<title>");
			sb.AppendLine(this.repositoryName + " Revision: " + this.revision);
			sb.AppendLine("</title>");
			sb.AppendLine("<style type=\"text/css\">");
			sb.AppendLine(GetFromResources("SubversionNotify.FormatTemplates.Default.css"));
			sb.AppendLine("</style>");
			sb.AppendLine("</head>");
			sb.AppendLine("<body>");
			sb.AppendLine("<h3>Log Message Change by " + userId + "</h3>");

			sb.AppendLine("<div id=\"msg\"><h3>New Log Message</h3><pre>" + htmlCommitMessage + "</pre></div>");
			sb.AppendLine("<div id=\"msg\"><h3>Old Log Message</h3><pre>" + linkedOldMessage.ToString() + "</pre></div>");
			sb.AppendLine("<h3>Revision Information</h3>");

			// Only the leading part of the header is kept, up to the index of the first "<h3>" in
			// headerInfo; the header must contain "<h3>", because a result of -1 makes Substring
			// throw.
			sb.AppendLine(headerInfo.Replace("#fileList#", "").Substring(0, headerInfo.IndexOf("<h3>")));
			sb.AppendLine("</div>");
			sb.AppendLine("<div class=\"toplink\"><br />Email Generated: " + DateTime.Now.ToString() + "</div>");
			sb.AppendLine("<div class=\"createdby\"><br /><a href=\"http://www.SubversionNotify.example\">" + Assembly.GetExecutingAssembly().GetName().Name + " v" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</a></div>\r\n");
			sb.AppendLine("</body></html>");
			subject = "Log Message Change to Revision " + this.revision;
			// The plain-text version carries the unencoded old message, whereas the HTML page
			// shows the encoded and linked copy.
			simpleMessage = "*** Log Message Change***\r\nOld Message:\r\n" + oldMessage + "\r\n\r\nNew Message and Commit Values:\r\n\r\n" + commitMessage + "\r\n\r\n" + simpleFileList;

            return sb.ToString();
		}

		/// <summary>
		/// Fills the Header.txt template from svnlook header output and returns it; the out
		/// parameters give the plain header, the linked HTML message, the shortened message and the
		/// commit date.
		/// </summary>
		private string GetInfoHeader(List<ItemTrackingSet> trackedItems, List<string> fileList, out string simpleHeader, out string htmlCommitMessage, out string textCommitMessage, out string commitDate)
		{
			commitDate = String.Empty;
			textCommitMessage = String.Empty;
			List<RepoPathConfig> applicableConfigs = null;
			htmlCommitMessage = String.Empty;
			string commitMessage = String.Empty;

			// Will load different messages based on current log message
			string rawInfoHeader = this.svnLook.GetSubversionInfo(InfoType.Header).Trim();

			log.Debug("InfoHeader :: Raw Header message - \r\n" + rawInfoHeader);

			// e.g. repository name "proj" and revision "42" give "Repository: proj", "Revision:
			// 42", then the raw header lines.
			simpleHeader = "Repository: " + this.repositoryName + "\r\n";
			simpleHeader += "Revision: " + this.revision + "\r\n" + rawInfoHeader;

			// Splitting on '\n' alone leaves a trailing '\r' on each line for CRLF output, which
			// is why every line is trimmed before use.
			string[] infoHeader = rawInfoHeader.Split('\n');
			string infoHtml = GetFromResources("SubversionNotify.FormatTemplates.Header.txt");

			infoHtml = infoHtml.Replace("#repository#", this.repositoryName);
			infoHtml = infoHtml.Replace("#revision#", this.revision);

			string userName = string.Empty;
			if (infoHeader[0] != null)
			{
				if (cfg != null && cfg.MailServer != null)
				{
					string email;
					string firstLast;
					// Lookup by the trimmed user ID; a result becomes " (First Last email)" for
					// display, while the userId field keeps the bare ID.
					ADHelper.GetEmailAddressFromUserID(infoHeader[0].Trim(), ref this.cfg, out email, out firstLast);
					if (email.Length > 0 || firstLast.Length > 0)
					{
						userName = " (" + firstLast + " " + email + ")";
					}
				}
				string infoUser = infoHeader[0].Trim() + userName;
				infoHtml = infoHtml.Replace("#userId#", infoUser);
				this.userId = infoHeader[0].Trim();
			}
			if (infoHeader[1] != null)
			{
				infoHtml = infoHtml.Replace("#date#", infoHeader[1].Trim());
				commitDate = infoHeader[1].Trim();
			}
			// A log message exists only when there are more than three lines; e.g. four lines give
			// a one-line message.
			if (infoHeader.Length > 3)
			{
				StringBuilder infoMessage = new StringBuilder();
				StringBuilder htmlInfoMessage = new StringBuilder();
				for (int i = 3; i < infoHeader.Length; i++)
				{
					infoMessage.Append(infoHeader[i].Trim() + "<BR>");
					htmlInfoMessage.Append(HttpUtility.HtmlEncode(infoHeader[i].Trim()) + "<BR>");
				}
				// Length is counted with the "<BR>" separators included; e.g. lines "Fix bug" and
				// "Done" give "Fix bug<BR>Done<BR>" (18 characters), which is not cut and becomes
				// "Fix bug Done " after the replace below.
				if (infoMessage.Length > 100)
				{
					commitMessage = infoMessage.ToString().Substring(0, 100) + "...";
				}
				else
				{
					commitMessage = infoMessage.ToString();
				}
				commitMessage = commitMessage.Replace("<BR>", " ");

				// The text message is this shortened single-line form, not the full log message.
				textCommitMessage = commitMessage;

				applicableConfigs = Program.SelectApplicableRepoConfigs(this.cfg, fileList);

				// Linking runs on the encoded builder, so the summaries and markup added by the
				// linker are not encoded again.
				this.ConvertTrackedItemNumbersToLinks(ref htmlInfoMessage, trackedItems);
				htmlCommitMessage = htmlInfoMessage.ToString();

				infoHtml = infoHtml.Replace("#commitMessage#", String.Format(logMessageTemplate, htmlInfoMessage.ToString()));

			}
			// e.g. "Fix bug Done " and revision "42" give "Fix bug Done [42]"; with no log message
			// the subject is just "[42]".
			this.messageSubject = commitMessage + "[" + this.revision + "]";
			// The marker remains only when the commit had no log message, so the default-message
			// search below runs only in that case.
			if (!infoHtml.Contains("#commitMessage#"))
			{
				return infoHtml;
			}

			if (applicableConfigs == null)
			{
				applicableConfigs = Program.SelectApplicableRepoConfigs(this.cfg, fileList);
			}
			// The first applicable configuration with a non-empty DefaultLogMessage wins; the loop
			// stops there.
			for (int i = 0; i < applicableConfigs.Count; i++)
			{
				if (applicableConfigs[i].DefaultLogMessage != null && applicableConfigs[i].DefaultLogMessage.Text.Length > 0)
				{
					string msg = string.Empty;
					if (applicableConfigs[i].DefaultLogMessage.Text.Contains("#user#"))
					{
						if (userName.Length > 0)
						{
							// userName holds " (First Last email)", so the parentheses are
							// stripped but the leading space is kept; with no lookup result "This
							// user" is used instead.
							msg = applicableConfigs[i].DefaultLogMessage.Text.Replace("#user#", userName.Replace("(", "").Replace(")", ""));
						}
						else
						{
							msg = applicableConfigs[i].DefaultLogMessage.Text.Replace("#user#", "This user");
						}
					}
					else
					{
						msg = applicableConfigs[i].DefaultLogMessage.Text;
					}
					infoHtml = infoHtml.Replace("#commitMessage#", String.Format(logMessageTemplate, msg));
					break;
				}
			}

			// Clears the marker when no configuration supplied a default message.
			infoHtml = infoHtml.Replace("#commitMessage#", String.Empty);

			return infoHtml;
		}

		/// <summary>
		/// For each tracker that has a configuration, and for each of its item IDs, fetches the
		/// summary and replaces every occurrence of the ID text in sb with a link (or the plain ID)
		/// followed by the summary in italics.
		/// </summary>
		private void ConvertTrackedItemNumbersToLinks(ref StringBuilder sb, List<ItemTrackingSet> trackingItems)
		{
			StringBuilder summaries = new StringBuilder();
			for (int i = 0; i < trackingItems.Count; i++)
			{
				if (trackingItems[i].Tracker == null || trackingItems[i].Tracker.Configuration == null)
				{
					continue;
				}

				ItemTrackBase config = trackingItems[i].Tracker.Configuration;
				for (int j = 0; j < trackingItems[i].ItemIDs.Count; j++)
				{
					// The writer appends the encoded summary directly into the shared summaries
					// builder; disposing the writer leaves the builder's contents intact.
					using (StringWriter sw = new System.IO.StringWriter(summaries))
					{
						HttpUtility.HtmlEncode(trackingItems[i].Tracker.GetItemSummaryText(trackingItems[i].ItemIDs[j]), sw);
						sw.Flush();
					}
					string linkText;
					// A link is built only when the URL contains "{0}"; e.g. a URL ending in
					// "?id={0}" and ID "123" give an href ending in "?id=123".
					if (config.ItemLinkURL.Length > 0 && config.ItemLinkURL.IndexOf("{0}") > -1)
					{
						linkText = "<a href=\"" + String.Format(config.ItemLinkURL, trackingItems[i].ItemIDs[j]) + "\" title=\"Summary: " + summaries + "\">" + trackingItems[i].ItemIDs[j] + "</a><i>&nbsp;" + summaries.ToString() + "</i>";
					}
					else
					{
						linkText = trackingItems[i].ItemIDs[j] + "<i>&nbsp;" + summaries.ToString() + "</i>";
					}
					// This is a plain-text replacement over the whole builder, so every occurrence
					// of the ID string is rewritten, including occurrences inside longer text.
					sb.Replace(trackingItems[i].ItemIDs[j], linkText);
					// Resetting the length empties the summary so it does not carry over to the
					// next ID.
					summaries.Length = 0;
				}
			}
		}

        /// <summary>
        /// Returns list HTML with one FileList.txt section per change type that has files, in the
        /// order Added, Modified, Deleted, and outputs a plain-text listing plus the combined path
        /// list.
        /// </summary>
        private string ChangeFileHTML(out string simpleFileList, out List<string> fileList)
        {
            StringBuilder sb = new StringBuilder();

            // The anchor is built by FileNameAnchor, which BuildFileDiff also uses, so each list
            // entry links to the matching diff section.
            string itemTemplate = @"<li><a href=""#$anchor$"">$filename$</a></li>";
            string listTemplate = GetFromResources("SubversionNotify.FormatTemplates.FileList.txt");

            List<string> add;
            List<string> mod;
            List<string> del;

            ChangeFileList(out add, out mod, out del);
            fileList = new List<string>();
            fileList.AddRange(add);
            fileList.AddRange(mod);
            fileList.AddRange(del);

            simpleFileList = string.Empty;
            if (add.Count > 0)
            {
                simpleFileList += "Added:\r\n";
                // Each section appends its own template and then replaces #fileList#; earlier
                // sections have already lost their marker, so only the newly appended one is
                // filled.
                sb.Append(listTemplate.Replace("#changeType#", "Added"));
                StringBuilder files = new StringBuilder();
                for (int i = 0; i < add.Count; i++)
                {
                    string fnAnchor = FileNameAnchor(add[i]);
                    files.Append(itemTemplate.Replace("$anchor$", fnAnchor).Replace("$filename$", add[i]));
                    simpleFileList += add[i] + "\r\n";
                }
                sb.Replace("#fileList#", files.ToString());
            }
            if (mod.Count > 0)
            {
                simpleFileList += "Modified:\r\n";
                sb.Append(listTemplate.Replace("#changeType#", "Modified"));
                StringBuilder files = new StringBuilder();
                for (int i = 0; i < mod.Count; i++)
                {
                    string fnAnchor = FileNameAnchor(mod[i]);
                    files.Append(itemTemplate.Replace("$anchor$", fnAnchor).Replace("$filename$", mod[i]));
                    simpleFileList += mod[i] + "\r\n";
                }
                sb.Replace("#fileList#", files.ToString());
            }
            if (del.Count > 0)
            {
                simpleFileList += "Deleted:\r\n";
                sb.Append(listTemplate.Replace("#changeType#", "Deleted"));
                StringBuilder files = new StringBuilder();
                for (int i = 0; i < del.Count; i++)
                {
                    string fnAnchor = FileNameAnchor(del[i]); 
                    files.Append(itemTemplate.Replace("$anchor$", fnAnchor).Replace("$filename$", del[i]));
                    simpleFileList += del[i] + "\r\n";
                }
                sb.Replace("#fileList#", files.ToString());
            }
            if (simpleFileList == null)
                simpleFileList = "";

            return sb.ToString();
        }
        /// <summary>
        /// Sorts svnlook changed-file lines by their first character: "A" added, "U" modified, "D"
        /// deleted; any other first character is ignored.
        /// </summary>
        private void ChangeFileList(out List<string> add, out List<string> mod, out List<string> del)
        {
            string rawChanged = this.svnLook.GetSubversionInfo(InfoType.ChangeFileList);

            string[] changedFiles = rawChanged.Split('\n');
            add = new List<string>();
            mod = new List<string>();
            del = new List<string>();

            for (int i = 0; i < changedFiles.Length; i++)
            {
                // Empty lines, such as the one after a final newline, are skipped before
                // Substring.
                if (changedFiles[i].Length == 0)
                {
                    continue;
                }
                string type = changedFiles[i].Substring(0, 1);
                switch (type)
                {
                    case "A":
                        // e.g. "A   trunk/a.cs" becomes "trunk/a.cs"; Trim also drops the trailing
                        // '\r' left by splitting on '\n'.
                        add.Add(changedFiles[i].Substring(1).Trim());
                        break;
                    case "U":
                        mod.Add(changedFiles[i].Substring(1).Trim());
                        break;
                    case "D":
                        del.Add(changedFiles[i].Substring(1).Trim());
                        break;
                }
            }
        }
		private string DiffFilesHTML()
		{
			string diffs = this.svnLook.GetSubversionInfo(InfoType.UnifiedDiff);

			return DiffFilesHTML(diffs);
		}

        /// <summary>
        /// Turns the unified diff into HTML by passing each file section, which starts at a line
        /// beginning with Modified, Added or Deleted, to BuildFileDiff.
        /// </summary>
        private string DiffFilesHTML(string unifiedDiff)
        {
            // svnlook may emit a file's description line after its diff header; reorder it first
            if (unifiedDiff.TrimStart().StartsWith("---"))
			{
                // Input that begins with a "---" line has the file description after the diff, so
                // the lines are reordered before parsing.
                unifiedDiff = ReprocessForSvnLookDefect(unifiedDiff);
			}

            StringBuilder sb = new StringBuilder();

            string[] diffLines = unifiedDiff.Split('\n');
			int leaveIndex = 0;

            int i = 0;
            while (i < diffLines.Length)
            {
                if (diffLines[i].StartsWith("Modified") || diffLines[i].StartsWith("Added") || diffLines[i].StartsWith("Deleted"))
                {
					// BuildFileDiff returns at least i + 1 in leaveIndex, so the loop always
					// advances; lines outside a file section are skipped one at a time.
					sb.Append(BuildFileDiff(diffLines, i, out leaveIndex).Trim());
                    i = leaveIndex;
                }
                else
                {
                    i++;
                }
            }

			// These replacements join consecutive deleted or inserted elements into one element
			// with line breaks and put a line break between other adjacent tags;
			// StringBuilder.Replace is case-sensitive, so the two "</INS>" patterns match only
			// upper-case tags.
			sb.Replace("</del><del>", "\r\n");
			sb.Replace("</ins><ins>", "\r\n");
            sb.Replace("<span class=cx></span>", "");

            sb.Replace("</span><span", "</span>\r\n<span");
            sb.Replace("</span><ins>", "</span>\r\n<ins>");
            sb.Replace("</span><del>", "</span>\r\n<del>");
            sb.Replace("</INS><SPAN", "</ins>\r\n<span");
            sb.Replace("</INS><DEL>", "</ins>\r\n<del>");
            sb.Replace("</del><span", "</del>\r\n<span");
            sb.Replace("</del><ins>", "</del>\r\n<ins>");

            return sb.ToString();
        }
        /// <summary>
        /// Fills diff.txt for the file section starting at lines[index] and returns the index of
        /// the first line it did not consume in leaveIndex.
        /// </summary>
        private string BuildFileDiff(string[] lines, int index, out int leaveIndex)
        {
            StringBuilder sb = new StringBuilder();
            leaveIndex = index;
            string fileBaseTemplate = GetFromResources("SubversionNotify.FormatTemplates.diff.txt");

            fileBaseTemplate = fileBaseTemplate.Replace("#fileDesc#", fileDesc.Replace("#fileDesc#", lines[index].TrimEnd()));
            fileBaseTemplate = fileBaseTemplate.Replace("#anchor#", FileNameAnchor(lines[index]));
			// A .sbm file is rendered with GetSqlBuildDiff instead of its text diff; leaveIndex
			// moves only one line, so the caller skips the rest of that section line by line until
			// the next file header.
			if (lines[index].TrimEnd().ToLower().EndsWith(".sbm"))
			{
				fileBaseTemplate = fileBaseTemplate.Replace("#changeLines#", GetSqlBuildDiff(lines[index].TrimEnd()));
                // When it is a Sql Build Model diff, 
                // Go from a 'modfile' class to a 'patch' class
                fileBaseTemplate = fileBaseTemplate.Replace(" class=modfile", " class=patch");

				// Remove any remaining keywords from the diff file name section.
				Regex tags = new Regex("#\\w+#", RegexOptions.IgnoreCase);
				// Removes any leftover #word# markers, such as #prePost#, which the .sbm branch
				// never fills.
				fileBaseTemplate = tags.Replace(fileBaseTemplate, "");

				leaveIndex++;
				return fileBaseTemplate.Trim();
			}

            int i;
            for (i = index + 1; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("---"))
                {
					// The "---" line and the following "+++" line form the version info; i++ skips
					// the "+++" line so it is not rendered as an added line.
					fileBaseTemplate = fileBaseTemplate.Replace("#prePost#", prePostVersion.Replace("#prePost#", lines[i].TrimEnd() + "<br />" + lines[i + 1].TrimEnd()));
                    i++;
                }
                else if (lines[i].StartsWith("@@"))
                {
                    sb.AppendLine("\r\n" + linesIndex.Replace("#index#", HttpUtility.HtmlEncode(lines[i].TrimEnd())));
                }
                else if (lines[i].StartsWith("+"))
                {
                    sb.AppendLine(addLine.Replace("#line#", HttpUtility.HtmlEncode(lines[i].TrimEnd())));
                }
                else if (lines[i].StartsWith("-"))
                {
                    sb.AppendLine(deleteLine.Replace("#line#", HttpUtility.HtmlEncode(lines[i].TrimEnd())));
                }
                else if (!lines[i].StartsWith(" ") && lines[i].Trim().Length > 0 && !lines[i].StartsWith("==") &&!lines[i].StartsWith("\\ "))
                {
                    break;
                }
            }
            // The caller resumes at this line, so a header that stopped the loop starts the next
            // file section.
            leaveIndex = i;
			fileBaseTemplate = fileBaseTemplate.Replace("#changeLines#", sb.ToString());
			// Clears the marker when the section had no "---" line.
			fileBaseTemplate = fileBaseTemplate.Replace("#prePost#", string.Empty);
            return fileBaseTemplate;
        }
        
        /// <summary>
        /// For each line starting with "========", emits the last line held before it, then the
        /// separator, then the other held lines in their original order; e.g. "--- a", "+x",
        /// "Modified: b", "====" become "Modified: b", "====", "--- a", "+x".
        /// </summary>
        private string ReprocessForSvnLookDefect(string defective)
        {
            StringBuilder sb = new StringBuilder();
            List<string> holder = new List<string>();
            string[] lines = defective.Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                if(!lines[i].StartsWith("========"))
                {
                    holder.Add(lines[i]);
                    continue;
                }

                sb.Append(holder[holder.Count-1] + "\n");
                sb.Append(lines[i] + "\n");
                for (int j = 0; j < holder.Count-1; j++)
                {
                    sb.Append(holder[j] + "\n");
                }
                holder.Clear();
            }
            return sb.ToString();
        }

		/// <summary>
		/// Exports the .sbm file at this revision and at the previous one into temporary files,
		/// asks SqlUnifiedDiff for an HTML diff of them, and deletes both files afterwards.
		/// </summary>
		private string GetSqlBuildDiff(string description)
		{
			string fileUrl = "file:///" + this.repositoryPath.Replace('\\', '/') + "/" + description.Replace("Added:", "").Replace("Modified:", "").Replace("Deleted:", "").Trim();
			string fileName = fileUrl.Substring(fileUrl.LastIndexOf('/') + 1);
			string tempDir = @"C:\~SvnNotifyTmp\";
			if (!Directory.Exists(tempDir))
			{
				Directory.CreateDirectory(tempDir);
			}

			// Ten hex characters from a new Guid keep the file names of separate runs apart; the
			// revision must parse as Int32, so revision "1" yields previous revision "0".
			string NewSbmFilePath = tempDir + "SvnNotify-r" + this.revision + " " + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10) + " " + fileName;
			string OldSbmFilePath = tempDir + "SvnNotify-r" + (Int32.Parse(this.revision) -1).ToString() + " " + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10) + " " + fileName;

			SqlSync.BasicCompare.SqlUnifiedDiff diff;

			SvnProcessor svnProc = new SvnProcessor();
			svnProc.SvnPath = Program.SvnExePath(this.cfg, "svn.exe", svnProc.SvnPath);
			string htmlDiff;
			try
			{
				svnProc.GetSubversionAction(InfoType.Export, fileUrl, NewSbmFilePath, this.revision);
				svnProc.GetSubversionAction(InfoType.Export, fileUrl, OldSbmFilePath, (Int32.Parse(this.revision)-1).ToString());

				diff = new SqlSync.BasicCompare.SqlUnifiedDiff();
				htmlDiff = diff.GetHTMLDiff(NewSbmFilePath, OldSbmFilePath, false);
			}
			finally
			{
				if (File.Exists(NewSbmFilePath))
				{
					File.Delete(NewSbmFilePath);
				}
				if (File.Exists(OldSbmFilePath))
				{
					File.Delete(OldSbmFilePath);
				}
			}

			return htmlDiff;

		}
        /// <summary>
        /// Takes an object and casts it to List&lt;string&gt;, so any other argument is caught by
        /// the outer handler; each directory gets its attributes reset, then a recursive .NET
        /// delete, then a WMI delete if it still exists.
        /// </summary>
        private void CleanUpSubversionDirs(object directories)
        {
            try
            {
                List<string> tempDirs = (List<string>)directories;
                for (Int16 i = 0; i < tempDirs.Count; i++)
                {
                    ResetDirectories(tempDirs[i]);
                    try
                    {
                        if (Directory.Exists(tempDirs[i]))
                        {
                            Directory.Delete(tempDirs[i], true);
                            log.Info("Successfully Deleted with .NET:\t" + tempDirs[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Unable to delete temp directory with .NET:\t" + tempDirs[i], ex);
                    }
                    try
                    {
                        if (Directory.Exists(tempDirs[i]))
                        {
                            Win32Delete(tempDirs[i]);
                            log.Info("Successfully Deleted with Win23:\t" + tempDirs[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Unable to delete temp directory with Win32:\t" + tempDirs[i], ex);
                        // Only a failure of the final WMI attempt for a directory is also written
                        // to the Windows event log.
                        System.Diagnostics.EventLog.WriteEntry("SubversionNotify", "Unable to delete temp directory:\r\n" + tempDirs[i] + "\r\n" + ex.ToString(), EventLogEntryType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Unable to delete temp directories", ex);
                System.Diagnostics.EventLog.WriteEntry("SubversionNotify", "Unable to delete temp directories:\r\n" + ex.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets every file and subdirectory to Normal attributes, recursively, because
        /// Directory.Delete fails on read-only files.
        /// </summary>
        private void ResetDirectories(string dir)
        {
            if (Directory.Exists(dir))
            {
                File.SetAttributes(dir, FileAttributes.Normal);
                for (int j = 0; j < Directory.GetFiles(dir).Length; j++)
                {
                    File.SetAttributes(Directory.GetFiles(dir)[j], FileAttributes.Normal);
                }
                for (int j = 0; j < Directory.GetDirectories(dir).Length; j++)
                {
                    ResetDirectories(Directory.GetDirectories(dir)[j]);
                }
            }
        }
        /// <summary>
        /// Deletes a directory through the WMI Win32_Directory Delete method and returns true when
        /// ReturnValue is 0.
        /// </summary>
        private bool Win32Delete(string directory)
        {
            // Backslashes are doubled and single quotes escaped for the WMI object path; e.g.
            // "C:\tmp" gives win32_Directory.Name='C:\\tmp'.
            string escapedDirectory = directory.Replace("\\", "\\\\").Replace("'", "\\'");
            string objectPath = "win32_Directory.Name='" + escapedDirectory + "'";
            using (System.Management.ManagementObject dir = new System.Management.ManagementObject(objectPath))
            {
                dir.Get();
                System.Management.ManagementBaseObject mboDelete = dir.InvokeMethod("Delete", null, null);

                if (System.Convert.ToInt32(mboDelete.Properties["ReturnValue"].Value) != 0)
                    return false;
                return true;
            }
        }

        private string FileNameAnchor(string input)
        {
            // No spaces allowed; Bad track record when combined with href
            input = input.Replace(" ", "");

            // Slashes can give some issues, where one file may hide another
            // File Name: SomeClass.cs, Directory: Component.cs/  === same anchor
            input = input.Replace(@"/", "");

            // Never know how libraries will interpret these tags, best just to remove them
            input = input.Replace(".", "");
            // The prefixes are removed after spaces, so diff headers and bare list paths give the
            // same anchor; e.g. "Modified: trunk/a.cs" and "trunk/a.cs" both become "trunkacs".
            input = input.Replace("Modified:", "");
            input = input.Replace("Added:", "");
            input = input.Replace("Deleted:", "");
            return input.Trim();

        }
        /// <summary>
        /// Reads an embedded manifest resource as text; a missing name yields a null stream, and
        /// the resulting reader error is rethrown with the resource name.
        /// </summary>
        internal string GetFromResources(string resourceName)
        {
            Assembly assembly = this.GetType().Assembly;

            using (Stream inStream = assembly.GetManifestResourceStream(resourceName))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(inStream))
                    {
                        return sr.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error retrieving from Resources. Tried '" + resourceName + "'\r\n" + ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Predicate for RemoveAll; a trailing "/" marks a directory entry in the changed-file
        /// list.
        /// </summary>
        private bool RemoveFolderListings(string val)
        {
            if (val.EndsWith("/"))
            {
                return true;
            }
            return false;
        }
    }
}
