using Microsoft.Win32;

namespace QUALANIX.Business
{
    /// <summary>
    /// Chooses the OLE DB provider used to open Excel and Access input files.
    /// </summary>
    public static class OLEDBProvider
    {
        /// <summary>
        /// Returns "Provider=...;", to be followed by "Data Source=". The newest Access Database
        /// Engine registered on the machine is used; without one, the 2010 engine
        /// (Microsoft.ACE.OLEDB.12.0) is named, and opening the file then reports that the provider
        /// is not registered.
        /// </summary>
        public static string GetOLEDBProvider()
        {
            string provider = "Microsoft.ACE.OLEDB.12.0";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.16.0"))
            {
                if (key != null)
                    provider = "Microsoft.ACE.OLEDB.16.0";
            }
            return "Provider=" + provider + ";";
        }
    }
}
