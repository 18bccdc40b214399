using log4net;
using SubversionNotify.Data;

namespace SubversionNotify.Data
{
	/// <summary>
	/// The CommitInfo Class. 
	///   - Holds the CommitDetails of the commit
	///   - Adds info about the Files,
	///			   the email that needs to be sent, and etc.
	/// </summary>
	internal class CommitInfo
	{
		/// <summary>
		/// The files affected in the commit
		/// </summary>
		internal FileData Files
		{
			get
			{
				return files;
			}
			set
			{
				files = value;
			}
		}

		/// <summary>
		/// The email message that needs to be generated and sent
		/// </summary>
		internal EMailMessageData EmailMessage
		{
			get
			{
				return emailMessage;
			}
			set
			{
				emailMessage = value;
			}
		}

		/// <summary>
		/// The Commit Details of the commit
		/// </summary>
		internal CommitDetails CommitDetails
		{
			get
			{
				return commitDetails;
			}
			set
			{
				commitDetails = value;
			}
		}

		/// <summary>
		/// The Sub Class related to the email data
		/// </summary>
		internal class EMailMessageData
		{
			/// <summary>
			/// The subject of the email
			/// </summary>	
			public string StandardSubject
			{
				get
				{
					return standardSubject;
				}
				set
				{
					standardSubject=value;
				}
			}

			/// <summary>
			/// The standard messaage that needs to be sent as text
			/// </summary>	
			public string TextBasedMessageBody
			{
				get
				{
					return textMessageBody;
				}
				set
				{
					textMessageBody=value;
				}
			}

			/// <summary>
			/// The message that needs to be sent in html
			/// </summary>	
			public string HtmlMessageBody
			{
				get
				{
					return htmlMessageBody;
				}
				set
				{
					htmlMessageBody=value;
				}
			}
            
			/// <summary>
			/// The commit message in HTML format 
			/// </summary>	
			public string HtmlCommitMessage
			{
				get
				{
					return htmlCommitMessage;
				}
				set
				{
					htmlCommitMessage=value;
				}
			}

			/// <summary>
			/// A property to check if the messageExceedsLimit
			/// </summary>
			public bool MessageExceedsLimit
			{
				get
				{
					return messageExceedsLimit;
				}
				set
				{
					messageExceedsLimit=value;
				}
			}

			/// <summary>
			/// Specified the zip location if an error messsage is to be sent
			/// </summary>
			public string ZipFileName
			{
				get
				{
					return zipFileName;
				}
				set
				{
					zipFileName=value;
				}
			}

			// Variables declaration
			private string standardSubject = string.Empty;
			/// <summary>
			/// All text fields start as empty strings rather than null, so callers can concatenate
			/// or test Length without a null check.
			/// </summary>
			private string textMessageBody = string.Empty;
			private string htmlMessageBody = string.Empty;
			private string htmlCommitMessage=string.Empty;
			/// <summary>
			/// Stays false until something sets it; nothing in this class compares a message
			/// against a limit.
			/// </summary>
			private bool messageExceedsLimit=false;
			private string zipFileName=string.Empty;
		}

		// Variables
		private FileData files = new FileData();
		/// <summary>
		/// Every sub-object is created up front, so a new CommitInfo never exposes null Files,
		/// EmailMessage or CommitDetails.
		/// </summary>
		private EMailMessageData emailMessage = new EMailMessageData();
		private CommitDetails commitDetails = new CommitDetails();

		/// <summary>
		/// The constructor of the class - Commit Info
		/// </summary>
		public CommitInfo()
		{
		}
	}
}
