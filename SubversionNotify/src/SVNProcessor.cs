using System;
using log4net;
using SubversionNotify.Data;

namespace SubversionNotify
{
	/// <summary>
	/// This class is used to execute Subversion commands (svn.exe) like checkout 
	/// and export and returns the result.
	/// </summary>
	internal class SvnProcessor
	{
		/// <summary>
		/// The location of the SVNCommand
		/// </summary>
		public string SvnPath
		{
			get{
				return svnPath;
			}
			set
			{
				svnPath = value;
			}
		}

		// Variable declaration
		private string svnPath = @"C:\Program Files\Subversion\bin\svn.exe";

		/// <summary>
		/// The constructor of the class.
		/// </summary>
		public SvnProcessor()
		{
		}
	
		/// <summary>
		/// This function is used to execute subversion commands like checkout and export
		/// </summary>
		/// <param name="infType">The information about the comamnds</param>
		/// <param name="repoURL">The URL in the repository</param>
		/// <param name="destinationPath">The local destination path</param>
		/// <param name="revision">The revision number in repository</param>
		/// <returns>function returns the execution info</returns>
		internal string GetSubversionAction(InfoType infType,string repoURL,string destinationPath,string revision)
		{
			// An InfoType other than Checkout or Export leaves the arguments empty, and svn.exe is
			// then started with no command.
			string arguments = System.String.Empty;			
			switch(infType)
			{
				
				case InfoType.Checkout:			// checkout the folder from the Subversion server
					arguments=" checkout \"" +
						EscapeQuotes(repoURL) +"\" \"" +
						EscapeQuotes(destinationPath)+"\" --revision "+
						revision;
						break;

				case InfoType.Export:			// Fetch a particular file from the Subversion Server
					arguments=" export -r " + revision +
						" \""+EscapeQuotes(repoURL) +"\" \"" +
						EscapeQuotes(destinationPath)+"\"";
						break;
			}

			// Create a ProcessHelper object to execute SVN Command.
            ProcessHelper process = new ProcessHelper();
            // A zero exit code returns standard output; any other code returns the error output
            // instead, so callers get text either way and cannot tell success from failure by the
            // type of the result.
            return process.ExecuteProcess(svnPath,arguments) == 0 ? 
                process.Output : 
            	process.Error;
		}

		/// <summary>
		/// Escapes double quotes so that a value stays a single quoted argument
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			// A null value is passed through unchanged, so the concatenation above then adds
			// nothing between the quotes.
			return value == null ? value : value.Replace("\"", "\\\"");
		}

	}
}
