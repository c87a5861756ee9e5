/*
 * Runs the NQI risk-adjustment pass. One NQIIndicatorRA serves NQI 1, 2 and 3 in that order, and
 * each is announced through QINotification and given its Z and X vector lengths. The collected
 * results are written by a single FlushDataToDB at the end.
 */
using QUALANIX;
using System;

namespace RARates
{
    class NQICalcRARates
    {
        private NQIIndicatorRA RA;
        public event QINotificationEventHandler QINotification;
        protected virtual void Notify(QINotificationEventArgs e)
        {
            if (QINotification != null)
            {
                QINotification(this, e);
            }
        }
        private string _moduleName = "NQI";
        public NQICalcRARates()
        {
        }

        public void CalculateRates()
        {
            // Holds the NQI in progress for the exception text; -1 means building NQIIndicatorRA
            // failed, and 0 means the final flush failed.
            int nqiNum = -1;
            try
            {
                RA = new NQIIndicatorRA(_moduleName);
                nqiNum = 1;
                Notify(new QINotificationEventArgs(_moduleName, nqiNum, "started"));
                RA.NQISetModule(nqiNum, _moduleName, 2, 2);
                nqiNum = 2;
                Notify(new QINotificationEventArgs(_moduleName, nqiNum, "started"));
                RA.NQISetModule(nqiNum, _moduleName, 30, 30);
                nqiNum = 3;
                Notify(new QINotificationEventArgs(_moduleName, nqiNum, "started"));
                RA.NQISetModule(nqiNum, _moduleName, 10, 10);

                nqiNum = 0;
                Notify(new QINotificationEventArgs(_moduleName, nqiNum, "Finishing NQI"));
                RA.FlushDataToDB();
            }
            catch (Exception e)
            {
                throw new Exception("Application Exception in NQISetModule; NQI" + nqiNum.ToString(), e);
            }
        }
    }
}
