/*
 * Tests the post-commit notice by calling Program.Main in process with the hook's arguments after
 * real commits, then reading the message that the local SMTP listener recorded. Each test writes
 * its own RepoPathConfig elements, most of them starting from MailToTeam, so that one setting
 * changes per case. The settings cover the default log message, an Execute command, item tracker
 * links, the diff of an .sbm file and the zip sent for oversized mail.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SubversionNotify.Tests
{
    [Collection("hooks")]
    public class PostCommitTests
    {
        /// <summary>
        /// Left unclosed: callers append child elements and the closing RepoPathConfig tag.
        /// </summary>
        private const string MailToTeam = "<RepoPathConfig ControlledPaths=\"trunk/\"><MailTo Address=\"team@example.com\" />";
        private readonly DirectoryFixture directory;

        public PostCommitTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        [Fact]
        public void PostCommit_MailsTheNoticeWithTheDiffAndTheAuthor()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                Settings.Write(repository, smtp, directory, MailToTeam + "</RepoPathConfig>");
                repository.Write("trunk/a.txt", "one\ntwo\nthree\n");
                repository.Commit("Add a");
                repository.Write("trunk/a.txt", "one\nTWO\nthree\n");
                repository.Commit("Change a");

                // The arguments mirror the post-commit hook's, the repository path and the
                // revision, and Main must return 0.
                Assert.Equal(0, Program.Main(new[] { "post-commit", repository.RepoPath, "2" }));

                string mail = smtp.Single();
                Assert.Contains("Subject: Change a [2]", mail);
                Assert.Contains("To: team@example.com", mail);
                // Changed paths are listed under a "Modified:" heading, with lines ending in CRLF
                // as the SMTP data carries them.
                Assert.Contains("Modified:\r\ntrunk/a.txt", mail);
                // Only the middle line changed, so it shows up once as a removed line and once as
                // an added line.
                Assert.Contains("<del>-two</del>", mail);
                Assert.Contains("<ins>+TWO</ins>", mail);
                Assert.Contains("alice (Alice Smith alice@example.com)", mail);
            }
        }

        [Fact]
        public void PostCommit_EmptyLogMessageShowsTheDefaultMessage()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                // #user# in the default message is replaced by the committer's full name and mail
                // address from the directory, as the assertion below shows.
                Settings.Write(repository, smtp, directory, MailToTeam + "<DefaultLogMessage>#user# gave no log message.</DefaultLogMessage></RepoPathConfig>");
                repository.Write("trunk/a.txt", "one\n");
                repository.Commit("");

                Program.Main(new[] { "post-commit", repository.RepoPath, "1" });

                Assert.Contains("Alice Smith alice@example.com gave no log message.", smtp.Single());
            }
        }

        [Fact]
        public void PostCommit_ExecuteRunsTheCommandWithTheTokensReplaced()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                string output = Path.Combine(repository.Root, "execute.txt");
                // Two configs match the commit. The first controls trunk/src/ and trunk/lib/ and
                // echoes its expanded tokens into a file. The second controls trunk/ and runs
                // /bin/false, which writes nothing, so the file reflects only the first config's
                // run.
                Settings.Write(repository, smtp, directory,
                    "<RepoPathConfig ControlledPaths=\"trunk/src/,trunk/lib/\"><Execute Command=\"/bin/sh\" Arguments=\"-c &quot;echo #revision# #userId# #repository# #filesWithPaths# #controlledpaths# &gt; " + output + "&quot;\" /></RepoPathConfig>" +
                    "<RepoPathConfig ControlledPaths=\"trunk/\"><Execute Command=\"/bin/false\" /></RepoPathConfig>");
                repository.Write("trunk/src/a.cs", "a");
                repository.Write("trunk/src/b.cs", "b");
                repository.Write("trunk/readme.txt", "r");
                repository.Commit("Add sources");

                Program.Main(new[] { "post-commit", repository.RepoPath, "1" });

                // Worked through: #revision# is 1, #userId# is alice and #repository# is the
                // folder name "repo". #filesWithPaths# holds only the two src files, comma-joined,
                // because readme.txt falls to the trunk/ config. #controlledpaths# is the config's
                // own ControlledPaths, and echo adds the newline.
                Assert.Equal("1 alice repo trunk/src/a.cs,trunk/src/b.cs trunk/src/,trunk/lib/\n", File.ReadAllText(output));
            }
        }

        [Fact]
        public void PostCommit_LinksTrackedItemsToTheirPagesWithTheirSummaries()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                // The page title in this local file is what the notice shows as the item's
                // summary.
                File.WriteAllText(Path.Combine(repository.Root, "BUG-12.html"), "<html><head><title>Login fails</title></head></html>");
                // {0} takes the matched item id, so BUG-12 resolves to BUG-12.html in the
                // repository root.
                string url = "file://" + repository.Root + "/{0}.html";
                Settings.Write(repository, smtp, directory, MailToTeam + Tracker(url) + "</RepoPathConfig>");
                repository.Write("trunk/a.txt", "one\n");
                repository.Commit("Fixes BUG-12");

                Program.Main(new[] { "post-commit", repository.RepoPath, "1" });

                // The matched id becomes a link whose title attribute and trailing italic text
                // both carry the page title.
                Assert.Contains("<a href=\"" + string.Format(url, "BUG-12") + "\" title=\"Summary: Login fails\">BUG-12</a><i>&nbsp;Login fails</i>", smtp.Single());
            }
        }

        [Theory]
        [InlineData("file:///no/such/folder/{0}.html", "BUG-12</a><i>&nbsp;</i>")]
        [InlineData("file:///no/such/folder/bugs.html", "Fixes BUG-12<i>&nbsp;</i>")]
        public void PostCommit_ItemWithoutSummaryStillMails(string url, string expected)
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                Settings.Write(repository, smtp, directory, MailToTeam + Tracker(url) + "</RepoPathConfig>");
                repository.Write("trunk/a.txt", "one\n");
                repository.Commit("Fixes BUG-12");

                Program.Main(new[] { "post-commit", repository.RepoPath, "1" });

                // In both cases the notice is still mailed, with an empty italic summary.
                Assert.Contains(expected, smtp.Single());
            }
        }

        private static string Tracker(string url)
        {
            // ItemPattern is a regular expression matched in the log message; xsi:type names the
            // tracker type that the XML reader builds.
            return "<ItemTrackers><ItemTracker xsi:type=\"ItemTrackBase\" ItemPattern=\"BUG-\\d+\" ItemLinkURL=\"" + url + "\" /></ItemTrackers>";
        }

        [Fact]
        public void PostCommit_SqlBuildModelGetsTheStandInDiff()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                // Controls db/ so that the change to the .sbm file is mailed.
                Settings.Write(repository, smtp, directory, "<RepoPathConfig ControlledPaths=\"db/\"><MailTo Address=\"team@example.com\" /></RepoPathConfig>");
                repository.Write("db/build.sbm", "create table t\nold column\n");
                repository.Commit("Add build");
                repository.Write("db/build.sbm", "create table t\nnew column\n");
                repository.Commit("Change build");

                Program.Main(new[] { "post-commit", repository.RepoPath, "2" });

                // Only the patch div is searched, so text elsewhere in the mail can't satisfy the
                // checks; Singleline lets .*? cross lines, and the lazy match stops at the first
                // </div>.
                string patch = Regex.Match(smtp.Single(), "<div class=patch>.*?</div>", RegexOptions.Singleline).Value;
                // Traced through SqlUnifiedDiff: the first lines are equal and give a cx span.
                // Then common[2,1] and common[1,2] are both 0, and since 0 >= 0 the old line is
                // emitted as del before the new line as ins.
                Assert.Contains("<span class=cx> create table t</span>", patch);
                Assert.Contains("<del>-old column</del>", patch);
                Assert.Contains("<ins>+new column</ins>", patch);
            }
        }

        [Fact]
        public void PostCommit_TooLargeNoticeGoesOutZipped()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                // The listener answers 552 to any data over 20000 characters, so the
                // 30000-character file pushes the HTML notice over the limit.
                smtp.MaxSize = 20000;
                Settings.Write(repository, smtp, directory, MailToTeam + "</RepoPathConfig>");
                repository.Write("trunk/big.txt", new string('x', 30000));
                repository.Commit("Add big");

                Program.Main(new[] { "post-commit", repository.RepoPath, "1" });

                // Single asserts that exactly one message was kept; the rejected message isn't
                // recorded, and the accepted one has no HTML part.
                Assert.DoesNotContain("text/html", smtp.Single());
                // Read raw rather than through Single, because Part decodes the base64 parts
                // itself.
                string mail = smtp.Messages[0];
                Assert.Contains("trunk/big.txt", Encoding.UTF8.GetString(Part(mail, "text/plain")));
                using (ZipArchive zip = new ZipArchive(new MemoryStream(Part(mail, "application/zip"))))
                {
                    // The zip holds exactly one .html page, and that page carries the whole file
                    // content.
                    ZipArchiveEntry page = Assert.Single(zip.Entries);
                    Assert.EndsWith(".html", page.Name);
                    Assert.Contains(new string('x', 30000), new StreamReader(page.Open()).ReadToEnd());
                }
            }
        }

        /// <summary>
        /// The decoded content of the message's base64 part of that type
        /// </summary>
        private static byte[] Part(string mail, string contentType)
        {
            // Takes the first occurrence of the content type, skips to the blank line ending the
            // part headers and captures the base64 text. FromBase64String ignores the embedded
            // CRLFs, and a failed match gives an empty string and so an empty array.
            return System.Convert.FromBase64String(Regex.Match(mail, contentType + ".*?\r\n\r\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.Singleline).Groups[1].Value);
        }
    }
}
