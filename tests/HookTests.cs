/*
 * Runs the built program as real Subversion hooks. Each test makes a throwaway repository and a
 * local SMTP listener, writes the settings file and installs a hook script. It then drives the svn
 * client so that Subversion itself starts the program. The pre-commit tests read the client's
 * failure output for the refusal text, and the revprop test reads the one mail the listener
 * recorded.
 */
using Xunit;

namespace SubversionNotify.Tests
{
    /// <summary>
    /// The hooks that Subversion starts during a commit and a log message change, run by the svn client
    /// </summary>
    [Collection("hooks")]
    public class HookTests
    {
        /// <summary>
        /// The shared slapd fixture of the "hooks" collection; its port goes into each settings
        /// file so that the program can look up the committer's name and address.
        /// </summary>
        private readonly DirectoryFixture directory;

        public HookTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        [Fact]
        public void PreCommit_RefusesAFileNameThatDiffersOnlyInCase()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                Settings.Write(repository, smtp, directory, "<RepoPathConfig />");
                // "$1" and "$2" pass on Subversion's pre-commit arguments, the repository path and
                // the transaction name, after the hook name.
                repository.InstallHook("pre-commit", "\"$1\" \"$2\"");
                repository.Write("trunk/Foo.cs", "class Foo {}");
                repository.Commit("Add Foo");

                repository.Write("trunk/foo.cs", "class foo {}");
                // With expectFailure set, Run asserts that svn exits non-zero and returns the
                // combined output, which carries the hook's refusal text.
                string error = repository.Commit("Add foo", "alice", true);

                Assert.Contains("File name already exists (case-insensitive match)", error);
                // The trunk listing is searched after the committed Foo.cs is removed from it, so
                // any "foo.cs" left can only be the refused file.
                Assert.DoesNotContain("foo.cs", TestRepository.Run("svnlook", "tree " + repository.RepoPath + " trunk/").Replace("Foo.cs", ""));
            }
        }

        [Fact]
        public void PreCommit_RequiresALogMessageUnlessTheCommitterIsExcluded()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                repository.InstallHook("pre-commit", "\"$1\" \"$2\"");
                Settings.Write(repository, smtp, directory, "<RepoPathConfig ControlledPaths=\"trunk/\"><CommitRequirements RequireLogMessage=\"true\" /></RepoPathConfig>");
                repository.Write("trunk/a.txt", "a");

                // A message of one space counts as missing: the commit is refused and the error
                // names the controlled path.
                Assert.Contains("A log message is required for commits to trunk/", repository.Commit(" ", "alice", true));

                // The exclusion names the committer in upper case, so the second commit passing
                // shows that the user id match ignores case.
                Settings.Write(repository, smtp, directory, "<RepoPathConfig ControlledPaths=\"trunk/\"><CommitRequirements RequireLogMessage=\"true\" />" +
                    "<CommitterExclusions><CommitterExclude UserId=\"ALICE\" /></CommitterExclusions></RepoPathConfig>");
                // Without expectFailure, Run asserts a zero exit, so this commit with an empty
                // message must be accepted.
                repository.Commit("");
            }
        }

        [Fact]
        public void PostRevpropChange_MailsTheChangedLogMessage()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                Settings.Write(repository, smtp, directory, "<RepoPathConfig ControlledPaths=\"trunk/\"><MailTo Address=\"team@example.com\" /></RepoPathConfig>");
                repository.Write("trunk/a.txt", "a");
                repository.Commit("Old text");
                // Subversion refuses revision property changes unless a pre-revprop-change hook
                // exits zero; this one allows a change only when its fourth argument, the property
                // name, is svn:log.
                System.IO.File.WriteAllText(System.IO.Path.Combine(repository.RepoPath, "hooks", "pre-revprop-change"), "#!/bin/sh\n[ \"$4\" = \"svn:log\" ]\n");
                TestRepository.Run("chmod", "+x " + repository.RepoPath + "/hooks/pre-revprop-change");
                // Passes all five arguments: repository, revision, user, property name and action.
                repository.InstallHook("post-revprop-change", "\"$1\" \"$2\" \"$3\" \"$4\" \"$5\"");

                // Replaces revision 1's log message through the client, which fires both revprop
                // hooks in turn.
                TestRepository.Run("svn", "propset --revprop -r 1 svn:log \"New text\" " + repository.Url + " --username alice");

                string mail = smtp.Single();
                Assert.Contains("Subject: Log Message Change to Revision 1", mail);
                // The mail names the changing user with the full name and address that the
                // directory returned.
                Assert.Contains("Log Message Change by alice (Alice Smith alice@example.com)", mail);
                Assert.Contains("<h3>New Log Message</h3><pre>New text", mail);
                Assert.Contains("<h3>Old Log Message</h3><pre>Old text", mail);
            }
        }
    }
}
