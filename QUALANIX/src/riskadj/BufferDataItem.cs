/*
 * Holds values for one indicator and row in two parallel sets, suffixed POA and NOPOA, each with
 * one int and two doubles; rowNumber is stored as a string.
 */
using System;

namespace QUALANIX.riskadj
{
    class BufferDataItem
    {
        public int indicator_number { get; set; }
        public String rowNumber { get; set; }
        public int P_Y_P_X_Z_POA { get; set; }
        public double rate_POA { get; set; }
        public double PWHT_POA { get; set; }
        public int P_Y_P_X_Z_NOPOA { get; set; }
        public double rate_NOPOA { get; set; }
        public double PWHT_NOPOA { get; set; }

    }
}
