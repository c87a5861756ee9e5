using System;
using System.Data;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;

namespace RARates
{
    /// <summary>
    /// Runs the risk-adjustment calculators of the modules being generated (IQI; PDI together with
    /// NQI, as the indicator queries do) whose indicators include a risk-adjusted one
    /// (indicators.risk_adjust_discharge = 'Y'), and passes their notifications on.
    /// </summary>
    public class RiskAdj
    {
        public event QINotificationEventHandler QINotification;

        public RiskAdj()
        {
        }

        protected virtual void Notify(object sender, QINotificationEventArgs e)
        {
            if (QINotification != null)
                QINotification(sender, e);
        }

        /// <summary>
        /// Exceptions of a calculator are passed on; the modules after it are not run.
        /// </summary>
        public void CalculateRiskAdjustments()
        {
            if (QUALANIX.global.options.IQIModuleSelected && IsRiskAdjusted("IQI"))
            {
                IQICalcRARates iqi = new IQICalcRARates();
                iqi.QINotification += Notify;
                iqi.CalculateRates();
            }
            if (QUALANIX.global.options.PDIModuleSelected && IsRiskAdjusted("PDI"))
            {
                PDICalcRARates pdi = new PDICalcRARates();
                pdi.QINotification += Notify;
                pdi.CalculateRates();
            }
            if (QUALANIX.global.options.PDIModuleSelected && IsRiskAdjusted("NQI"))
            {
                NQICalcRARates nqi = new NQICalcRARates();
                nqi.QINotification += Notify;
                nqi.CalculateRates();
            }
        }

        private static bool IsRiskAdjusted(string module)
        {
            using (SqlConnection conn = new SqlConnection(QUALANIX.global.ExtractStringFromSS(QUALANIX.global.dbSecureConnString)))
            {
                DataTable rows = SqlHelper.ExecuteDataset(conn, CommandType.Text,
                    "SELECT COUNT(*) FROM indicators WHERE module = @module AND risk_adjust_discharge = 'Y'",
                    new SqlParameter("@module", module)).Tables[0];
                return Convert.ToInt32(rows.Rows[0][0]) > 0;
            }
        }
    }
}
