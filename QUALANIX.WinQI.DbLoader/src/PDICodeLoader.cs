/*
 * Passes "PDI" to the CodeLoader base and adds nothing else.
 */
using QUALANIX.WinQI.DbLoader.Actions.Generic;

namespace QUALANIX.WinQI.DbLoader.Actions
{
    public class PDICodeLoader : CodeLoader
    {
        public PDICodeLoader() : base("PDI")
        { }
    }
}
