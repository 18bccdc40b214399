using System;
using System.Diagnostics;
using log4net;
using System.IO;
using System.Collections.Generic;
using SubversionNotify.Data;

namespace SubversionNotify
{
	/// <summary>
	/// This class implements the feature when a file is checked-in, to 
	/// check whether that file already exists with the same capitalization. 
	/// </summary>
	
	internal class CaseCheck
	{ 
		private static readonly ILog log = LogManager.GetLogger(typeof(CaseCheck));
        /// <summary>
        /// Shared by every call in the process and never cleared; each directory's listing is
        /// fetched once and reused for all later files, so it reflects the first fetch only.
        /// </summary>
        private static Dictionary <string, string[]> listing=null;

        /// <summary>
		/// This function verifies if adding this new file would create a 
        /// conflict in the file name due to the case in-sensitive file name matches.
		/// </summary>
		internal static bool HasCaseInsensitiveMatch(string svnFormatFileName, SvnLookProcessor svnLook, out string message)
		{
            svnFormatFileName = svnFormatFileName.Trim();
			message=string.Empty;
			// Input is one svnlook "changed" line such as "A   trunk/Foo.cs"; only lines starting
			// with A, meaning added, are checked.
			if (!svnFormatFileName.StartsWith("A")){
				return(false); // not a file addition
			}
			
			string pathInRepo;
			string fileName;
			
			// If the file is in the folder the path
			if(svnFormatFileName.IndexOf("/") > -1)
			{
				fileName=svnFormatFileName.Substring(svnFormatFileName.LastIndexOf("/")+1,
					svnFormatFileName.Length - svnFormatFileName.LastIndexOf("/")-1);
				// Starting at index 1 drops the status letter, and Trim removes the padding, so "A
				// trunk/Foo.cs" gives "trunk/" with the trailing slash kept and fileName "Foo.cs".
				pathInRepo=svnFormatFileName.Substring(1,svnFormatFileName.LastIndexOf("/")).Trim();
			}
			else
			{
				fileName=svnFormatFileName.Substring(1);
				pathInRepo= @"/";
			}
			fileName=fileName.ToLower().Trim();        
			log.Debug("HasCaseInsensitiveMatch :: fileName=" + fileName);
			log.Debug("HasCaseInsensitiveMatch :: pathInRepo="+pathInRepo);
			
            // The listing is fetched only on a cache miss, and only for this one directory.
            if (listing==null || !listing.ContainsKey(pathInRepo)) {
                GenerateListing(new string[] {pathInRepo}, svnLook);
            }
			string [] files =  listing[pathInRepo];
			for(int i=0;i<files.Length;i++)
			{
				// Both sides are lower-cased, so "foo.cs" matches "Foo.cs". An exact-case match is
				// also reported, because the listing comes from the already committed tree.
				if(files[i].Trim() == fileName) 
				{
					log.Debug("HasCaseInsensitiveMatch :: files["+i+"]="+files[i].Trim());
					message="File name already exists (case-insensitive match). \r\nFile in repo:          '" + pathInRepo+ files[i].Trim() + "'\r\nFile trying to commit: '"+svnFormatFileName+"'";				
                    return(true); // case insensitive match found - throw error
				}
			}
			return(false);
		}

        internal static void GenerateListing(string[] directoryList, SvnLookProcessor svnLook)
        {
            if(listing==null)
            {
                listing=new Dictionary<string, string[]>();
            }

            for(int oIndex=0; oIndex<directoryList.Length; oIndex++)
            {
                if(listing.ContainsKey(directoryList[oIndex]))
                    continue;

                string info = svnLook.GetSubversionInfo(InfoType.Tree,directoryList[oIndex]);
                // An access failure is only logged; the error text is still split and cached as if
                // it were a listing, so later checks in that directory compare against it.
                if(info.ToLower().StartsWith("svnlook: file not found:") || info.ToLower().StartsWith("svnlook: can't open file"))
                {
                    log.Error("SVN Error -- Unable to access repository at " + svnLook.RepositoryPath + " ; " + directoryList[oIndex] +"\r\n" + info);
                }
                string[] entries=info.ToLower().Split(new Char[] {'\n'},StringSplitOptions.RemoveEmptyEntries);
                for(int iIndex=0; iIndex<entries.Length; iIndex++)
                {
                    // This removes the lower-cased directory prefix wherever it occurs in the
                    // line, not only at the start, so a name containing the directory text is
                    // shortened too.
                    entries[iIndex] = entries[iIndex].Replace(directoryList[oIndex].ToLower(),"").Trim();
                }

                // The key keeps the caller's original casing while the values are lower-cased;
                // lookups must use the same casing as pathInRepo.
                listing.Add(directoryList[oIndex], entries);
            }
        }
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public CaseCheck()
		{
		}
	}
}
