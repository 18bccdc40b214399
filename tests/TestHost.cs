/*
 * Hosts the tests. It provides a minimal SMTP server that records messages, a throwaway repository
 * with working copy and hook installer, an slapd directory holding one person and the writer of
 * the program's settings file. Tests make a TestRepository and an SmtpListener per test, while one
 * DirectoryFixture is shared by every class in the "hooks" collection. Settings.Write joins all
 * three into SubversionNotify.cfg next to the built assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SubversionNotify.Tests
{
    /// <summary>
    /// An SMTP listener on 127.0.0.1 that records each message; messages above MaxSize get 552
    /// </summary>
    internal class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 makes the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the Serve thread, so readers lock on the list itself.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Compared with the length in characters of the collected data, including the CRLF added
        /// after each line.
        /// </summary>
        public int MaxSize = int.MaxValue;

        public SmtpListener()
        {
            listener.Start();
            // A background thread doesn't keep the test process alive; it serves one client
            // connection at a time.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// The one recorded message, quoted-printable decoded
        /// </summary>
        public string Single()
        {
            lock (Messages)
            {
                Assert.Single(Messages);
                // Quoted-printable decoding: soft breaks "=\r\n" are removed first, then each =XX
                // becomes one char of that byte value, so multi-byte UTF-8 stays as separate
                // chars.
                return Regex.Replace(Messages[0].Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                // Stopping the listener in Dispose makes AcceptTcpClient throw, which ends this
                // loop.
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                using (client)
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 localhost");
                    string line;
                    // Every command other than DATA and QUIT, such as EHLO, MAIL and RCPT, just
                    // gets 250.
                    while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("250 ok");
                            continue;
                        }
                        writer.WriteLine("354 go ahead");
                        StringBuilder data = new StringBuilder();
                        // A lone "." ends the data, and a leading dot on any other line is dropped
                        // to undo SMTP dot-stuffing.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        }
                        // An oversized message gets 552 and is not recorded, but the session goes
                        // on, so the client can send another message.
                        if (data.Length > MaxSize)
                        {
                            writer.WriteLine("552 message exceeds the size limit");
                            continue;
                        }
                        lock (Messages) { Messages.Add(data.ToString()); }
                        writer.WriteLine("250 ok");
                    }
                    // Also sent when the client closes without QUIT.
                    writer.WriteLine("221 bye");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// A repository in a temp folder with a working copy, and the folder of svn.exe and
    /// svnlook.exe links that the settings' ExePath names
    /// </summary>
    internal class TestRepository : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "svnnotify-" + Guid.NewGuid().ToString("N"));
        public string RepoPath { get { return Path.Combine(Root, "repo"); } }
        public string WorkingCopy { get { return Path.Combine(Root, "wc"); } }
        public string Links { get { return Path.Combine(Root, "links"); } }
        public string Url { get { return "file://" + RepoPath; } }

        public TestRepository()
        {
            Directory.CreateDirectory(Links);
            // The links give the installed svn and svnlook the .exe names expected inside the
            // ExePath folder.
            Run("ln", "-s /usr/bin/svn " + Links + "/svn.exe");
            Run("ln", "-s /usr/bin/svnlook " + Links + "/svnlook.exe");
            Run("svnadmin", "create " + RepoPath);
            Run("svn", "checkout -q " + Url + " " + WorkingCopy);
        }

        /// <summary>
        /// Runs a program and returns its standard output and error; fails on a non-zero exit
        /// unless expectFailure
        /// </summary>
        public static string Run(string exe, string arguments, bool expectFailure = false)
        {
            ProcessHelper process = new ProcessHelper();
            int exitCode = process.ExecuteProcess(exe, arguments);
            // Passes only when the exit outcome matches expectFailure: a non-zero exit fails by
            // default, and a zero exit fails when failure was expected; the message carries the
            // output.
            Assert.True(expectFailure == (exitCode != 0), exe + " " + arguments + ": " + process.Output + process.Error);
            return process.Output + process.Error;
        }

        public void Write(string path, string text)
        {
            string file = Path.Combine(WorkingCopy, path);
            // Creates parent folders so that nested paths such as trunk/src/a.cs can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>
        /// Adds what is new in the working copy and commits it with the svn client
        /// </summary>
        public string Commit(string message, string user = "alice", bool expectFailure = false)
        {
            // --force lets add pass over already versioned items and add the new ones beneath
            // them.
            Run("svn", "add -q --force " + WorkingCopy);
            return Run("svn", "commit " + WorkingCopy + " -m \"" + message + "\" --username " + user, expectFailure);
        }

        /// <summary>
        /// A hook script that starts the built program for this hook, as the README shows
        /// </summary>
        public void InstallHook(string hook, string arguments)
        {
            string script = Path.Combine(RepoPath, "hooks", hook);
            // exec replaces the shell with mono, so the program's exit code becomes the hook's.
            // MONO_IOMAP=all is set for it, and the hook name goes first, before the given
            // arguments.
            File.WriteAllText(script, "#!/bin/sh\nMONO_IOMAP=all exec /usr/bin/mono \"" + typeof(Program).Assembly.Location + "\" " + hook + " " + arguments + "\n");
            Run("chmod", "+x " + script);
        }

        public void Dispose()
        {
            // Removes the repository, the working copy and the links together.
            Run("rm", "-rf " + Root);
        }
    }

    /// <summary>
    /// slapd on 127.0.0.1 holding one person, alice, for the directory look-ups
    /// </summary>
    public class DirectoryFixture : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "svnnotify-ldap-" + Guid.NewGuid().ToString("N"));
        private readonly Process slapd;
        public readonly int Port;

        public DirectoryFixture()
        {
            Directory.CreateDirectory(Path.Combine(folder, "db"));
            // Loads the schemas that inetOrgPerson needs and serves an mdb database under
            // dc=example,dc=com from the db folder.
            File.WriteAllText(Path.Combine(folder, "slapd.conf"),
                "include /etc/ldap/schema/core.schema\ninclude /etc/ldap/schema/cosine.schema\ninclude /etc/ldap/schema/inetorgperson.schema\n" +
                "modulepath /usr/lib/ldap\nmoduleload back_mdb\ndatabase mdb\nsuffix \"dc=example,dc=com\"\ndirectory " + Path.Combine(folder, "db") + "\n");
            File.WriteAllText(Path.Combine(folder, "people.ldif"),
                "dn: dc=example,dc=com\nobjectClass: dcObject\nobjectClass: organization\no: Example\ndc: example\n\n" +
                "dn: uid=alice,dc=example,dc=com\nobjectClass: inetOrgPerson\nuid: alice\ncn: Alice Smith\ngivenName: Alice\nsn: Smith\nmail: alice@example.com\n");
            // slapadd loads both entries into the database before slapd is started.
            TestRepository.Run("/usr/sbin/slapadd", "-f " + folder + "/slapd.conf -l " + folder + "/people.ldif");

            // Binding to port 0 and releasing it finds a free port that slapd then binds.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", "-d 0 -f " + folder + "/slapd.conf -h ldap://127.0.0.1:" + Port + "/") { UseShellExecute = false });
            // Polls for a connection up to 100 times, 100 ms apart, so slapd has about ten seconds
            // to start listening.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("slapd did not start");
        }

        public void Dispose()
        {
            // Waiting for the exit lets the process finish before its folder is removed.
            slapd.Kill();
            slapd.WaitForExit();
            TestRepository.Run("rm", "-rf " + folder);
        }
    }

    /// <summary>
    /// Gives every class in the "hooks" collection the same DirectoryFixture instance, created once
    /// and disposed after the last of them.
    /// </summary>
    [CollectionDefinition("hooks")]
    public class HooksCollection : ICollectionFixture<DirectoryFixture>
    {
    }

    internal static class Settings
    {
        /// <summary>
        /// Writes SubversionNotify.cfg beside the program: the repository's links, the listener,
        /// the directory, and the given RepoPathConfig elements
        /// </summary>
        public static void Write(TestRepository repository, SmtpListener smtp, DirectoryFixture directory, string repoPathConfigs)
        {
            // The file is written next to the program's assembly, where the program reads its
            // settings.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            File.WriteAllText(Path.Combine(folder, "SubversionNotify.cfg"),
                "<subversionNotifyConfig xmlns=\"http://www.fentabex.com/SubversionNotifyConfig.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<SVNConfig ExePath=\"" + repository.Links + "\" />" +
                "<MailServer Name=\"127.0.0.1\" Port=\"" + smtp.Port + "\" From=\"svn@example.com\" />" +
                "<ActiveDirectory Path=\"LDAP://127.0.0.1:" + directory.Port + "/dc=example,dc=com\" />" +
                repoPathConfigs + "</subversionNotifyConfig>");
        }
    }
}
