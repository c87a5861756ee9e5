/*
 * Describes a crosswalk from one input column to a QI variable. The QI side lists the allowed
 * integer values with descriptions and warnings, and the input side lists each input value with
 * its count and the QI value it maps to, or null.
 */
using System.Collections.Generic;

namespace QUALANIX.Models
{
    public class CrossWalkVariables
    {
        public string inputName { get; set; }
        public int inputColID { get; set; }
        public string qiName { get; set; }
        public bool isRequired { get; set; }
        public List<qiValue> qiValues { get; set; }
        public List<inputValue> inputValues { get; set; }
    }

    public class qiValue
    {
        public int value { get; set; }
        public string valueDescript { get; set; }
        public string warningMsg { get; set; }
    }
    public class inputValue
    {
        public string value { get; set; }
        public int count { get; set; }
        public int? qiMapping { get; set; } //can be null
    }

}
