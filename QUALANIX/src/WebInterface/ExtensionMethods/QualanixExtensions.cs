/*
 * Reads a public property of any object by name, matching case-insensitively through ToLower, and
 * returns null when no property matches.
 */
using System;
using System.Linq;

namespace QUALANIX.WebInterface.ExtensionMethods
{
    public static class QualanixExtensions
    {
        public static object GetPropartyValue(this object o ,string PropartyName )
        {
            return  o.GetType().GetProperties().Where(x => x.Name.ToLower().Equals(PropartyName.ToLower())).Select(x => x.GetValue(o, null)).FirstOrDefault();
        }
       
    }
}
