/*
 * Runs risk-adjusted rate calculation for the PDI module. One PDIIndicatorRA instance handles a
 * fixed sequence of indicator numbers, each with its own vector sizes, and a "started"
 * notification goes out before each one. The collected data is flushed once at the end, and any
 * failure is rewrapped with the step that was running.
 */
using System;
using System.Data.SqlClient;
using ZENVITRA.DataApplicationBlock;
using QUALANIX;

namespace RARates
{
    internal class PDICalcRARates
    {

        /// <summary>
        /// Created anew on each CalculateRates call and shared by every indicator in that run.
        /// </summary>
        PDIIndicatorRA RA;

        #region events
        /// <summary>
        /// Notification event
        /// </summary>
        public event QINotificationEventHandler QINotification;

        /// <summary>
        /// Method fires the event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void Notify(QINotificationEventArgs e)
        {
            // With no subscribers, nothing is raised.
            if (QINotification != null)
                QINotification(this, e); //fires the event
        }
        #endregion

        private string _moduleName = "PDI";


        public PDICalcRARates()
        {
        }

        public void CalculateRates()
        {
            // Tracks the step for the error message. A value of -1 means building PDIIndicatorRA
            // failed, giving "PDI-1"; 0 means the final flush failed; any other value names the
            // indicator.
            int indicatorNumber =  -1;
            try
            {
                RA = new PDIIndicatorRA(_moduleName);

                indicatorNumber = 1;
                Notify(new QINotificationEventArgs(_moduleName, 1, "started"));
                // The last two arguments size both covariate vectors. Every indicator here passes
                // equal values, from 2 for PDI 8 and 11 up to 34 for PDI 12.
                RA.PDISetModule(1, _moduleName, 12, 12);

                indicatorNumber = 2;
                Notify(new QINotificationEventArgs(_moduleName, 2, "started"));
                RA.PDISetModule(2, _moduleName, 5, 5);

                indicatorNumber = 5;
                Notify(new QINotificationEventArgs(_moduleName, 5, "started"));
                RA.PDISetModule(5, _moduleName, 3, 3);

                indicatorNumber = 6;
                Notify(new QINotificationEventArgs(_moduleName, 6, "started"));
                RA.PDISetModule(6, _moduleName, 11, 11);

                indicatorNumber = 8;
                Notify(new QINotificationEventArgs(_moduleName, 8, "started"));
                RA.PDISetModule(8, _moduleName, 2, 2);

                indicatorNumber = 9;
                Notify(new QINotificationEventArgs(_moduleName, 9, "started"));
                RA.PDISetModule(9, _moduleName, 16, 16);
             
                indicatorNumber = 10;
                Notify(new QINotificationEventArgs(_moduleName, 10, "started"));
                RA.PDISetModule(10, _moduleName, 12, 12);

                indicatorNumber = 11;
                Notify(new QINotificationEventArgs(_moduleName, 11, "started"));
                RA.PDISetModule(11, _moduleName, 2, 2);

                indicatorNumber = 12;
                Notify(new QINotificationEventArgs(_moduleName, 12, "started"));
                RA.PDISetModule(12, _moduleName, 34, 34);
    
                indicatorNumber = 0;
                // The notification carries 12 even though indicatorNumber is already 0.
                Notify(new QINotificationEventArgs(_moduleName, 12, "Finishing PDI"));
       
                RA.FlushDataToDB();
            }
            catch (Exception err)
            {
                // The original exception stays as InnerException.
                throw new Exception("Application Exception in PDISetModule; PDI" + indicatorNumber.ToString() , err);
            }
        }
    }
}
