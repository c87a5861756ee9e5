using System;

namespace RARates
{
    /// <summary>
    /// Runs the risk-adjustment calculators of the modules being generated (IQI; PDI together with
    /// NQI, as the indicator queries do) and passes their notifications on.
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
            if (QUALANIX.global.options.IQIModuleSelected)
            {
                IQICalcRARates iqi = new IQICalcRARates();
                iqi.QINotification += Notify;
                iqi.CalculateRates();
            }
            if (QUALANIX.global.options.PDIModuleSelected)
            {
                PDICalcRARates pdi = new PDICalcRARates();
                pdi.QINotification += Notify;
                pdi.CalculateRates();

                NQICalcRARates nqi = new NQICalcRARates();
                nqi.QINotification += Notify;
                nqi.CalculateRates();
            }
        }
    }
}
