// Stand-in for the outside SqlSync library's SqlUnifiedDiff, which no package registry serves:
// a plain line diff of two text files, written for this project from its one caller.
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Web;

namespace SqlSync.BasicCompare
{
    public class SqlUnifiedDiff
    {
        /// <summary>
        /// Diffs the text of two files line by line, each line HTML-encoded: kept lines in a
        /// "cx" span, removed lines in del and added lines in ins. A missing file counts as empty.
        /// </summary>
        /// <param name="laterFile">the file as it is now</param>
        /// <param name="earlierFile">the file as it was</param>
        public string GetHTMLDiff(string laterFile, string earlierFile, bool unused)
        {
            string[] a = ReadLines(earlierFile);
            string[] b = ReadLines(laterFile);

            // common[i, j] is the length of the longest common run of lines of a[i..] and b[j..]
            int[,] common = new int[a.Length + 1, b.Length + 1];
            for (int i = a.Length - 1; i >= 0; i--)
            {
                for (int j = b.Length - 1; j >= 0; j--)
                {
                    common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : System.Math.Max(common[i + 1, j], common[i, j + 1]);
                }
            }

            StringBuilder sb = new StringBuilder();
            int x = 0, y = 0;
            while (x < a.Length || y < b.Length)
            {
                if (x < a.Length && y < b.Length && a[x] == b[y])
                {
                    sb.AppendLine("<span class=cx> " + HttpUtility.HtmlEncode(a[x++]) + "</span>");
                    y++;
                }
                else if (x < a.Length && (y == b.Length || common[x + 1, y] >= common[x, y + 1]))
                {
                    sb.AppendLine("<del>-" + HttpUtility.HtmlEncode(a[x++]) + "</del>");
                }
                else
                {
                    sb.AppendLine("<ins>+" + HttpUtility.HtmlEncode(b[y++]) + "</ins>");
                }
            }
            return sb.ToString();
        }

        private static string[] ReadLines(string path)
        {
            FileInfo file = new FileInfo(path);
            if (!file.Exists || file.Length == 0)
            {
                return new string[0];
            }
            // Read through a memory map: under MONO_IOMAP a FileStream takes the backslashes of
            // the caller's C:\~SvnNotifyTmp\ names for folders, while svn wrote the files under
            // those literal names in the current folder
            using (MemoryMappedFile map = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, 0, MemoryMappedFileAccess.Read))
            using (StreamReader reader = new StreamReader(map.CreateViewStream(0, file.Length, MemoryMappedFileAccess.Read)))
            {
                return reader.ReadToEnd().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            }
        }
    }
}
