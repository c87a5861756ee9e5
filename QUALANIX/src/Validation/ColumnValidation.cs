using System;
using QUALANIX.Models;

namespace QUALANIX.Validation
{
    public static class ColumnValidation {
        /// <summary>
        /// Checks the shape of an ICD-10 code. The diagnosis rules take precedence when both dxNum
        /// and prNum are set. Null or empty input always fails.
        /// </summary>
        public static bool ValidateICD10Code(this Column col, string val) {
            if (string.IsNullOrEmpty(val))
                return false;

            if (col.dxNum > 0) {
                // Diagnosis codes are 3 to 7 characters. Char.IsLetter and IsNumber also accept
                // lowercase and non-Latin characters.
                if (val.Length < 3 || val.Length > 7)
                    return false;
                //first character must be [A-Z]
                if (!Char.IsLetter(val[0]))
                    return false;
                //second character must be [0-9]
                if (!Char.IsNumber(val[1]))
                    return false;
                //last 5 characters must be [A-Z]or number
                // codes > 4 chars as long as the last 5 chars are [A-Z]or number
                for (int i = 2; i < val.Length; i++) {
                    if (!Char.IsLetterOrDigit(val[i]))
                        return false;
                }
            }
            else if (col.prNum > 0) {
                // Procedure codes must be exactly 7 letters or digits, with no position rules.
                if (val.Length != 7)
                    return false;
                for (int i = 0; i < val.Length; i++) {
                    if (!Char.IsLetterOrDigit(val[i]))
                        return false;
                }
            }
            else
                throw new NotSupportedException("Column is flagged as an ICD code, but it is neither a diagnosis or procedure");
            return true;
        }//end validateICD10Code

    }
}
