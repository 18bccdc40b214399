/*
 * Calls the program's helpers directly, with no hooks: choosing which RepoPathConfig entries apply
 * to a commit's files, dropping configs of other repositories and directory look-ups for an
 * unknown id. It also covers the Crypter round trip, decoding svnlook's escaped bytes and adding
 * files to a zip. Only the configuration test writes the settings file, and only it and the
 * directory test use the shared slapd fixture.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SubversionNotify.Integration;
using Xunit;

namespace SubversionNotify.Tests
{
    [Collection("hooks")]
    public class RulesTests
    {
        private readonly DirectoryFixture directory;

        public RulesTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        private static RepoPathConfig Config(string controlledPaths, bool excludeFromPrecedenceFilter = false)
        {
            // Sets only the path list and the precedence flag; everything else is left at its
            // default.
            return new RepoPathConfig { ControlledPaths = controlledPaths, ExcludeFromPrecedenceFilter = excludeFromPrecedenceFilter };
        }

        [Fact]
        public void SelectApplicableRepoConfigs_LongestPathWinsButExcludedConfigsGetAllTheirFiles()
        {
            RepoPathConfig trunk = Config("trunk/");
            // A leading "/" and ";" separators are accepted; this config holds a deeper trunk path
            // next to branches/.
            RepoPathConfig sources = Config("/trunk/src/;branches/");
            // Excluded from the precedence filter, and "/" matches every path.
            RepoPathConfig everything = Config("/", true);
            RepoPathConfig tags = Config("tags/");
            subversionNotifyConfig cfg = new subversionNotifyConfig { RepoPathConfig = new[] { trunk, sources, everything, tags } };

            // Traced: trunk/src/a.cs matches both trunk/ and /trunk/src/, and the longer path
            // takes it. trunk/readme.txt matches only trunk/, and docs/x.txt matches only "/".
            // tags/ gets nothing and is not returned, while "everything" receives all three files.
            List<RepoPathConfig> applicable = Program.SelectApplicableRepoConfigs(cfg, new List<string> { "trunk/src/a.cs", "trunk/readme.txt", "docs/x.txt" });

            Assert.Equal(new[] { trunk, sources, everything }, applicable);
            Assert.Equal(new[] { "trunk/readme.txt" }, trunk.RelevantCommittedFiles);
            Assert.Equal(new[] { "trunk/src/a.cs" }, sources.RelevantCommittedFiles);
            Assert.Equal(new[] { "trunk/src/a.cs", "trunk/readme.txt", "docs/x.txt" }, everything.RelevantCommittedFiles);

            // A second call replaces each config's file list: trunk's list is now empty.
            Program.SelectApplicableRepoConfigs(cfg, new List<string> { "tags/1.0/a.cs" });
            Assert.Empty(trunk.RelevantCommittedFiles);
            Assert.Equal(new[] { "tags/1.0/a.cs" }, tags.RelevantCommittedFiles);
        }

        [Fact]
        public void ReadConfiguration_DropsConfigsOfOtherRepositories()
        {
            using (TestRepository repository = new TestRepository())
            using (SmtpListener smtp = new SmtpListener())
            {
                Settings.Write(repository, smtp, directory,
                    "<RepoPathConfig ControlledPaths=\"a/\" ControlledRepos=\"other\" /><RepoPathConfig ControlledPaths=\"b/\" ControlledRepos=\"other;repo\" /><RepoPathConfig ControlledPaths=\"c/\" />");

                // ControlledRepos is matched against the repository folder name "repo". a/ lists
                // only another repository and is dropped, b/ lists repo among ";"-separated names,
                // and c/ lists none and stays.
                subversionNotifyConfig cfg = Program.ReadConfiguration(repository.RepoPath);

                Assert.Equal(new[] { "b/", "c/" }, System.Array.ConvertAll(cfg.RepoPathConfig, repoConfig => repoConfig.ControlledPaths));
            }
        }

        [Fact]
        public void ADHelper_GivesEmptyStringsWhenNobodyIsFound()
        {
            subversionNotifyConfig cfg = new subversionNotifyConfig { ActiveDirectory = new ActiveDirectory { Path = "LDAP://127.0.0.1:" + directory.Port + "/dc=example,dc=com" } };
            string email;
            string firstLast;

            // An id the directory doesn't hold leaves both outputs as empty strings rather than
            // null.
            ADHelper.GetEmailAddressFromUserID("nobody", ref cfg, out email, out firstLast);

            Assert.Equal("", email);
            Assert.Equal("", firstLast);
        }

        [Fact]
        public void Crypter_DecryptsWhatItEncrypted()
        {
            string encrypted = Crypter.Encrypt("secret password");

            Assert.NotEqual("secret password", encrypted);
            Assert.Equal("secret password", Crypter.Decrypt(encrypted));
        }

        [Fact]
        public void SvnLookUnicodeConverter_DecodesAMultiByteEscape()
        {
            // svnlook writes each non-ASCII byte as ?\ plus its decimal value; the converter joins
            // these bytes back into UTF-8 characters, two bytes for é and three for 中.
            Assert.Equal("Fix café 中", SvnLookUnicodeConverter.Convert("Fix caf?\\195?\\169 ?\\228?\\184?\\173"));
        }

        [Fact]
        public void ZipHelper_AppendAddsAFileThatUnpackGivesBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            File.WriteAllText(Path.Combine(folder, "one.txt"), "first");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "second");
            string zip = Path.Combine(folder, "package.zip");

            ZipHelper.CreateZipPackage(new[] { "one.txt" }, folder, zip);
            // The base folder here ends in "/", and entries are named relative to it.
            Assert.True(ZipHelper.AppendZipPackage(new[] { "two.txt" }, folder + "/", zip, false));
            Assert.True(ZipHelper.UnpackZipPackage(Path.Combine(folder, "out"), zip));

            Assert.Equal("first", File.ReadAllText(Path.Combine(folder, "out", "one.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "out", "two.txt")));

            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "three.txt"), "third");
            // The entry keeps its relative subfolder path, sub/three.txt.
            Assert.True(ZipHelper.AppendZipPackage(new[] { "sub/three.txt" }, folder + "/", zip, true));
            using (ZipArchive archive = new ZipArchive(File.OpenRead(zip)))
            {
                // Sorted by name because only the set of entries is checked: the two earlier files
                // survive the second append.
                Assert.Equal(new[] { "one.txt", "sub/three.txt", "two.txt" }, archive.Entries.Select(entry => entry.FullName).OrderBy(name => name));
            }
            Directory.Delete(folder, true);
        }
    }
}
