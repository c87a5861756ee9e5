using System;

namespace QUALANIX
{
    public class DQuarter
    {
        public const short NULLYEAR = -1;
        /// <summary>
        /// A sentinel for a missing quarter; ToString checks for it to print "Missing Quarter".
        /// </summary>
        public const byte NULLQTR = 132; //132 is off the calendar quarter scale and should not correspond to any real time period

        public short year = DQuarter.NULLYEAR;
        public byte dqtr = DQuarter.NULLQTR;

        public int numDischarges; //use this to populate ListBox items with "MMYYYY  (60,000 discharges)" or whatever is useful

        /// <summary>
        /// The arguments are raw database values: DBNull leaves the sentinel, and anything else
        /// must box exactly a short and a byte, or the cast throws.
        /// </summary>
        public DQuarter(object year, object dqtr, int numDischarges)
        {

            if (year != DBNull.Value)
                this.year = (short)year;

            if (dqtr != DBNull.Value)
                this.dqtr = (byte)dqtr;

            this.numDischarges = numDischarges;
        }

        public override string ToString()
        {
            if (dqtr != NULLQTR)
                return "Quarter " + dqtr.ToString() + "   (" + numDischarges.ToString() + " discharges)";
            else
                return "Missing Quarter    (" + numDischarges.ToString() + " discharges)";
                
        }
    }
}
