/*
 * Turns a click event into a string dictionary of tracking fields and passes it to
 * CustomerFeedbackManager.LogEvent. On success it also logs the dictionary as JSON. Save checks
 * the input, fills the fixed fields and then adds the caller's variables. SafeSave and
 * SafeCallCustomerFeedback wrap their calls so that exceptions go to ErrorHandler instead of
 * reaching the caller.
 */
namespace Business
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Aspect;
    using Entity;
    using Lenovo.TVT.CustomerFeedback.Manager;

    /// <summary>
    /// Handle the CFM to save the user activities.
    /// </summary>
    [LogAspect]
    public class ClickDataBusiness
    {
        /// <summary>
        /// Save the clickdata to CFM.
        /// </summary>
        /// <param name="clickdata">The object containing the information to be saved.</param>
        public void Save(ClickDataInfo clickdata)
        {
            // Input with no event name or a null variables list is dropped silently, and nothing
            // is sent.
            if (clickdata != null
                && !string.IsNullOrEmpty(clickdata.EventName) && clickdata.Variables != null)
            {
                try
                {
                    Dictionary<string, string> info = new Dictionary<string, string>();
                    info["visitorID"] = CustomerFeedbackManager.UserId;
                    info["eVar12"] = CustomerFeedbackManager.MachineId;
                    info["reportSuiteID"] = "REPORT_SUITE_ID";
                    info["serverUrl"] = "https://metrics.example/b/ss/REPORT_SUITE_ID/6";
                    info["sc_xml_ver"] = "1.0";
                    info["pageName"] = "lsc";
                    // The "o" round-trip format with the invariant culture writes local time with
                    // its UTC offset.
                    info["timestamp"] = DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                    info["events"] = clickdata.EventName;
                    
                    foreach (var item in clickdata.Variables)
                    {
                        // Each variable must be a key/value pair; null entries and arrays whose
                        // length is not exactly two are skipped.
                        if (item != null && item.Length == 2)
                        {
                            // The indexer overwrites existing keys, so a variable named like a
                            // fixed field, such as "pageName", replaces it, and among duplicate
                            // keys the later one wins.
                            info[item[0]] = item[1];
                        }
                    }

                    this.SafeCallCustomerFeedback(info);
                }
                catch (Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SafeCallCustomerFeedback(Dictionary<string, string> info)
        {
            try
            {
                CustomerFeedbackManager.LogEvent("Lenovo.TVT.CustomerFeedback.OmnitureSiteCatalyst", info);
                Logger.getInstance().info("ClickData Message Saved: " + JsonUtil.ToJson(info));
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SafeSave(ClickDataInfo clickdata)
        {
            try
            {
                // Save's null and empty checks run outside its own try block, so this catch also
                // covers anything thrown while reading clickdata.
                this.Save(clickdata);
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
        }
    }
}
