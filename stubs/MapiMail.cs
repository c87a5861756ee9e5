// Stand-in for SendFileTo.MAPI (hands a mail to the Windows MAPI mail client, which cannot be had
// here): it keeps the recipients and attachments and answers as a machine with no mail client does.
using System.Collections.Generic;

namespace SendFileTo
{
    public class MAPI
    {
        /// <summary>MAPI's general failure code, returned because no mail client is present.</summary>
        public const int MAPI_E_FAILURE = 2;

        private readonly List<string> recipientsTo = new List<string>();
        private readonly List<string> attachments = new List<string>();

        public IList<string> RecipientsTo
        {
            get { return recipientsTo; }
        }

        public IList<string> Attachments
        {
            get { return attachments; }
        }

        public string LastError { get; private set; }

        public bool AddRecipientTo(string email)
        {
            recipientsTo.Add(email);
            return true;
        }

        public void AddAttachment(string strAttachmentFileName)
        {
            attachments.Add(strAttachmentFileName);
        }

        /// <summary>
        /// Opens no window: there is no MAPI mail client, so the mail is not sent.
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            LastError = "No MAPI mail client is installed; the mail \"" + strSubject + "\" to "
                + string.Join(", ", recipientsTo) + " with " + attachments.Count + " attachment(s) was not sent.";
            return MAPI_E_FAILURE;
        }
    }
}
