using System;
using System.IO;
using System.Text;
using log4net;

using SubversionNotify.Data;
using ICSharpCode.SharpZipLib.Zip;

namespace SubversionNotify
{
	/// <summary>
	/// This class is used to execute svnlook.exe commands and returns the result.
	/// It is used to fetch the log message about the commit, the files changed in
	/// the commit, the diff of the commit, the tree of a directory etc.
	/// </summary>
	internal class SvnLookProcessor
	{
		/// <summary>
		/// The location of svnlook.exe
		/// </summary>
		public string SvnLookPath
		{
			get{
				return svnLookPath;
			}
			set
			{
				svnLookPath = value;
			}
		}
		/// <summary>
		/// The repository location var of the object
		/// </summary>
		public string RepositoryPath
		{
			get{
				return repositoryPath;
			}
			set
			{
				repositoryPath = value;
			}
		}

		/// <summary>
		/// The svn revision number that needs to be used for getting the log/changed files/difs etc
		/// </summary>
		public string Revision
		{
			get{
				return revision;
			}
			set
			{
				revision = value;
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="repositoryPath">The repository path</param>
		/// <param name="revision">The svn revision number</param>
		public SvnLookProcessor(string repositoryPath,string revision)
		{
			this.repositoryPath=repositoryPath;
			this.revision=revision;
		}

		#region Subversion::Info - refer to InfoType enums

		// Variable declaration
		private string svnLookPath = @"C:\Program Files\Subversion\bin\svnlook.exe";
		private string repositoryPath=string.Empty;
		private string revision=string.Empty;

		/// <summary>
		/// Overloaded version of the GetSubversionInfo() method.
		/// This is a stub method to call the Information fetching function
		/// </summary>
		/// <param name="infType">Infomation to fetch</param>
		/// <returns>string value that contains the required information</returns>
		internal string GetSubversionInfo(InfoType infType)
		{
			return GetSubversionInfo(infType,string.Empty);
		}

		/// <summary>
		/// Fetches the requested information from the repository using svnlook
		/// </summary>
		/// <param name="infType">Infomation to fetch</param>
		/// <param name="pathInRepo">The path in the repository (used for the tree)</param>
		/// <returns>The output of svnlook, or its error output if it failed</returns>
		internal string GetSubversionInfo(InfoType infType ,string pathInRepo)
		{
			// The executable is checked before every call, so a wrong path fails with this message
			// instead of a process start error.
			if(!File.Exists(svnLookPath))
			{
				// can't find command line processor - throw exception and die
				throw new ApplicationException("Unable to locate svnlook.exe. Please check and correct your SVNConfig -> ExePath attribute setting");
			}

			// Variable declaration
			string arguments = System.String.Empty;

			// Sets the arguments that needs to be passed 
			switch(infType)
			{
				// Post-commit cases pass the value of Revision with --revision, while the PreCommit
				// cases pass that same field with --transaction, so the field must hold a
				// transaction name when those are used.
				case InfoType.ChangeFileList:
					// Store the Changed File list - Repository become available only after commit.
					arguments = " changed " +
								"\"" +
								  repositoryPath +
								"\" " +
								"--revision " +
								revision;
					break;
				case InfoType.PreCommitChangeFileList:	
					// Store Info about all files currently in transaction
					arguments = " changed " +
								"\"" +
								repositoryPath +
								"\" " +
								"--transaction " 
								+ revision;
					break;
				case InfoType.Header:
					// Store the header info of the revision
					arguments = " info " +
								"\"" +
								  repositoryPath +
								"\" " +
								"--revision " +
								revision;
					break;
				case InfoType.UnifiedDiff:
					// Get info about all the dif in GNU format
					arguments = " diff " + 
								"\"" +
								repositoryPath +
								"\" " + 
								"--revision " 
								+ revision;
					break;
				case InfoType.PreCommitLog:
					// Gets the log messsage and associated information about a particular commit
					arguments = " log " 
								+ "\"" 
								+ repositoryPath 
								+ "\" " 
								+ "--transaction " 
								+ revision;
					break;
				case InfoType.PostCommitLog:
					arguments = " log " 
						        + "\"" 
								+ repositoryPath 
								+ "\""
								+ " --revision " 
								+ revision;
							break;
				// Here the repository path comes after the transaction option, the reverse of the
				// other cases; svnlook accepts either order.
				case InfoType.PreCommitDirectoriesChanged:
					// Gets all the directories that are going to change in the commit
					arguments = " dirs-changed " 
								+ "--transaction " 
								+ revision 
								+ " \""
								+ repositoryPath 
								+ "\"";
					break;
				case InfoType.PreCommitInfo:
					// Gets info about the transaction
					arguments = " info " 
								+ "--transaction " 
								+ revision 
								+ " \""
								+ repositoryPath 
								+ "\"";
					break;
				case InfoType.Tree:
					// List all the contents of a directory
					arguments = " tree \"" 
								+ repositoryPath 
								+ "\" \"" 
								+ EscapeQuotes(pathInRepo) 
								+ "\" --full-paths";
					break;
			}

			// Create a ProcessHelper object to execute SVN Command.
			ProcessHelper process = new ProcessHelper();
            
			// The third argument is passed only here, not in SvnProcessor. Both outputs go through
			// the same conversion, so error text is returned like normal output.
			if(process.ExecuteProcess(svnLookPath,arguments,true)==0)
			{
				return SvnLookUnicodeConverter.Convert(process.Output);
			}
			else
			{
				return SvnLookUnicodeConverter.Convert(process.Error);
			}
		}

		/// <summary>
		/// Escapes double quotes so that a value stays a single quoted argument
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			return value == null ? value : value.Replace("\"", "\\\"");
		}

		//Gets the important pre-commit information including userid, commit message, and other information
		internal CommitDetails GetPreCommitDetails()
		{
			CommitDetails details = new CommitDetails();
			details.Revision = Revision;
			details.Repository = RepositoryPath;
			string information = GetSubversionInfo(InfoType.PreCommitInfo);
			// svnlook info prints author, date and log-message size on lines 0 to 2, and the log
			// message from line 3 on. Splitting on '\n' alone leaves any '\r', which Trim removes
			// from the user id only.
			string[] lines = information.Split('\n');
			if(lines.Length > 0)
			{
				details.UserId = lines[0].Trim();
			}
			// Assumption :: Every line in 3rd position 
			// and thereafter is commit message
			if(lines.Length > 3)
			{
				// For output like "jdoe", date, "12", "fix", "more", the message becomes
				// "fix\nmore". With three lines or fewer the message is left unset.
				details.CommitMessage = string.Join("\n",lines,3,lines.Length-3);
			}
			return details;
		}
	}

	#endregion Subversion::Info
}
