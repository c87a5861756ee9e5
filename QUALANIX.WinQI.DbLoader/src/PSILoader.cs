/*
 * Declares three CodeLoader subclasses, for PSI, IQI and PQI, which differ only in the name passed
 * to the base constructor.
 */
using QUALANIX.WinQI.DbLoader.Actions.Generic;

namespace QUALANIX.WinQI.DbLoader.Actions
{
    public class PSICodeLoader : CodeLoader
    {
        public PSICodeLoader() : base("PSI")
        { }
    }
}

namespace QUALANIX.WinQI.DbLoader.Actions
{
    /// <summary>
    /// The IQI and PQI loaders follow the same pattern.
    /// </summary>
    public class IQICodeLoader : CodeLoader
    {
        public IQICodeLoader() : base("IQI")
        { }
    }
}

namespace QUALANIX.WinQI.DbLoader.Actions
{
    public class PQICodeLoader : CodeLoader
    {
        public PQICodeLoader() : base("PQI")
        { }
    }
}
