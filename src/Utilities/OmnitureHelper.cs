/*
 * Sends analytics tracking: it copies the page name, account, hierarchy and prop fields of an
 * Omniture model into a new AppMeasurement and calls track on it.
 */
namespace NORROVIO.ScoreCenter.Utilities
{
    using System;
    using System.Windows;
    using com.omniture;
    using NORROVIO.ScoreCenter.Common;
    using NORROVIO.ScoreCenter.Models;

    public static class OmnitureHelper
    {
        public static void SendTrackingData(Omniture data)
        {
            // Any exception from building or sending the measurement is caught and dropped, so a
            // tracking failure never reaches the caller.
            try 
            {
                // Null data sends nothing.
                if (data == null)
                    return;

                var om = new AppMeasurement
                {
                    pageName = data.PageName,
                    account = data.Account,
                    hier1 = data.Hier1,
                    prop1 = data.Prop1,
                    prop2 = data.Prop2,
                    prop29 = data.Prop29,
                    prop35 = data.Prop35,
                };
                
                om.track();

            }catch(Exception){}
        }
    }
}
