namespace QUALANIX.riskadj
{
    /// <summary>
    /// Plain holder for one regression's outputs; the setters do no checks.
    /// </summary>
    public class RiskAdjustmentResult
    {
        /* Regression for probability of POA   4/13/2011 */
        public string RegressionModel { get; set; }
        public double ehat { get; set; }
        /* Regression for probability of POA   4/13/2011 */

        /* Regression for O/E Analysis  4/13/2011 */
        public int P_Y_P_X_Z_POA { get; set; }
        public double PWHT_POA { get; set; }
    }
}
