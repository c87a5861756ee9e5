// Stand-in for SendFileTo.MAPI (hands a mail to the Windows MAPI mail client, which cannot be had
// here): it answers as a machine with no mail client does.
namespace SendFileTo
{
    public class MAPI
    {
        /// <summary>MAPI's general failure code, returned because no mail client is present.</summary>
        public const int MAPI_E_FAILURE = 2;

        public bool AddRecipientTo(string email)
        {
            return true;
        }

        public void AddAttachment(string strAttachmentFileName)
        {
        }

        /// <summary>
        /// Opens no window: there is no MAPI mail client, so the mail is not sent.
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            return MAPI_E_FAILURE;
        }
    }
}
