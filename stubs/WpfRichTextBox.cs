// Stand-in for WPF's System.Windows.Controls.RichTextBox (Mono has no WPF): Business/RTFBoxConverter
// only creates one per thread, so only the constructor is given.
namespace System.Windows.Controls
{
    public class RichTextBox
    {
        public RichTextBox()
        {
        }
    }
}
