using System;
using System.DirectoryServices;
using log4net;

namespace SubversionNotify.Integration
{
    /// <summary>
    /// Looks up a committer in the directory that the settings' ActiveDirectory names
    /// </summary>
    internal static class ADHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ADHelper));

        /// <summary>
        /// Gives the mail address and "first last" name of the account whose sAMAccountName or uid
        /// is the user ID; empty strings when there is no directory or nobody is found.
        /// </summary>
        internal static void GetEmailAddressFromUserID(string userId, ref subversionNotifyConfig cfg, out string email, out string firstLast)
        {
            email = string.Empty;
            firstLast = string.Empty;
            if (cfg == null || cfg.ActiveDirectory == null || string.IsNullOrEmpty(cfg.ActiveDirectory.Path))
            {
                return;
            }

            ActiveDirectory ad = cfg.ActiveDirectory;
            try
            {
                string userName = string.IsNullOrEmpty(ad.UserName) ? null : Crypter.Decrypt(ad.UserName);
                string password = string.IsNullOrEmpty(ad.Password) ? null : Crypter.Decrypt(ad.Password);
                using (DirectoryEntry root = new DirectoryEntry(ad.Path, userName, password))
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(|(sAMAccountName=" + userId + ")(uid=" + userId + "))"))
                {
                    SearchResult result = searcher.FindOne();
                    if (result == null)
                    {
                        return;
                    }
                    email = GetProperty(result, "mail");
                    firstLast = (GetProperty(result, "givenName") + " " + GetProperty(result, "sn")).Trim();
                }
            }
            catch (Exception ex)
            {
                // The notice still goes out without the name
                log.Error("Unable to search the directory at " + ad.Path + " for " + userId, ex);
            }
        }

        private static string GetProperty(SearchResult result, string name)
        {
            ResultPropertyValueCollection values = result.Properties[name];
            return values != null && values.Count > 0 ? values[0].ToString() : string.Empty;
        }
    }
}
