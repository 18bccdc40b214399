/*
 * Declares template placeholder strings as constants in three nested groups, with no state or
 * methods.
 */
using System;

namespace SubversionNotify
{
    /// <summary>
    /// Token values are the exact strings expected in templates, each wrapped in '#'. Casing is not
    /// uniform: ControlledPaths is all lowercase.
    /// </summary>
    class ReplacementTokens
    {
        internal class Public
        {
            public const string ControlledPaths = "#controlledpaths#";
            public const string RepoPhysicalPath = "#repoPhysicalPath#";
            public const string ItemNumber = "#itemNumber#";
            /// <summary>
            /// The closing '#' keeps this value from occurring inside FilesWithPathsAndChangeType,
            /// where "filesWithPaths" is followed by "And" rather than '#'.
            /// </summary>
            public const string FilesWithPaths = "#filesWithPaths#";
            public const string FilesWithPathsAndChangeType = "#filesWithPathsAndChangeType#";
            public const string FileNames = "#fileNames#";
        }

        /// <summary>
        /// Tokens that are common across scripting
        /// </summary>
        internal class Shared
        {
            public const string Repository = "#repository#";
            public const string Revision = "#revision#";
            public const string UserID = "#userId#";
            /// <summary>
            /// Likewise "#user#" does not occur inside "#userId#", since 'I' follows "user" there
            /// instead of '#'.
            /// </summary>
            public const string User = "#user#";
            public const string Date = "#date#";
            public const string CommitMessage = "#commitMessage#";
        }

        internal class Internal
        {
            public const string Anchor = "#anchor#";
            public const string ChangeLines = "#changeLines#";
            public const string PrePost = "#prePost#";
            public const string Index = "#index#";
            public const string Line = "#line#";
            public const string ChangeType = "#changeType#";
            /// <summary>
            /// The value is spelled "fileDesc", so it differs from the member name.
            /// </summary>
            public const string FileDescription = "#fileDesc#";
            public const string FileList = "#fileList#";
        }
    }
}
