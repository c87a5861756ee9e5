using System.Windows.Controls;

using System.Threading;

namespace QUALANIX.Business
{
    /// <summary>
    /// Provides a RichTextBox per thread for RTF conversion.
    /// </summary>
    public static class RTFBoxConverter
    {
        /// <summary>
        /// Each thread gets its own box because a WPF control can only be used on the thread that
        /// created it.
        /// </summary>
        [System.ThreadStatic]
        private static System.Windows.Controls.RichTextBox m_RtfConverter;

        /// <summary>
        /// Define a static thread variable
        /// </summary>
        public static Thread m_ConvertThread;  

        /// <summary>
        /// Return RichTextBox for the current thread
        /// </summary>
        public static System.Windows.Controls.RichTextBox ThreadSafeRTFConverter
        {
            get
            {
                // Created lazily, since a ThreadStatic field initializer would run on only one
                // thread.
                if (m_RtfConverter == null)
                {
                    m_RtfConverter = new System.Windows.Controls.RichTextBox();
                }
                return m_RtfConverter;
            }
        }
    }
}
