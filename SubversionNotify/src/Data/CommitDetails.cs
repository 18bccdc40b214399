/*
 * Plain holders for commit data: FileData pairs a change-type listing string with a list of file
 * paths, and CommitDetails keeps each commit field as a string behind pass-through properties with
 * no checks.
 */
using System.Collections.Generic;

namespace SubversionNotify.Data
{
    class FileData
    {
        public string FileListingWithChangeType
        {
            get { return fileListingWithChangeType; }
            set { fileListingWithChangeType = value; }
        }

        public List<string> FileListing
        {
            get { return fileListing; }
            set { fileListing = value; }
        }
        private string fileListingWithChangeType = string.Empty;
        /// <summary>
        /// Starts as an empty list, so callers can add paths without a null check; the setter can
        /// still replace it with null.
        /// </summary>
        private List<string> fileListing =new List<string>();
    }
    class CommitDetails
    {
        private string userId = string.Empty;
        /// <summary>
        /// Unlike the other fields, revision and commitMessage start as null; ToString still works
        /// because string concatenation treats null as empty.
        /// </summary>
        private string revision;
        private string repository = string.Empty;
        private string commitMessage;
        private string commitDate = string.Empty;
        private string controlledPaths = string.Empty;
        private string simpleSvnInfoMessage = string.Empty;

        public override string ToString()
        {
            // Emits user, revision, repository and message as tab-separated lines ending in CRLF;
            // date, paths and info message are omitted.
            return "User ID =\t" + userId + "\r\nRevision =\t" + revision + "\r\nRepo =\t" + repository + "\r\nMessage =\t" + commitMessage + "\r\n";
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        public string Repository
        {
            get { return repository; }
            set { repository = value; }
        }

        public string CommitMessage
        {
            get { return commitMessage; }
            set { commitMessage = value; }
        }

        public string CommitDate
        {
            get { return commitDate; }
            set { commitDate = value; }
        }

        public string ControlledPaths
        {
            get { return controlledPaths; }
            set { controlledPaths = value; }
        }

        public string SimpleSvnInfoMessage
        {
            get { return simpleSvnInfoMessage; }
            set { simpleSvnInfoMessage = value; }
        }
    }
}
