/*
 * Collects Windows Update state for SoftwareUpdatesInfo from two sources: the times of event 40 in
 * the Windows Update client's operational event log, and the AUOptions value under the
 * automatic-update registry key. GetWindowsUpdateInformation reads the log first and hands any
 * failure to ErrorHandler instead of rethrowing it. It then reads the registry, so a log failure
 * still leaves the status filled. GetTVSUInformation works apart from that: it copies the
 * software-update tool's dictionary from SoftwareUpdateBusiness onto the caller's object and uses
 * defaults for missing keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using Business.DataAccess.Interfaces;
using Entity;
using Microsoft.Win32;
using WindowsRegistry;

namespace Business.DataAccess
{
    public class SoftwareUpdateData : Data, ISoftwareUpdateData
    {
        /// <summary>
        /// Applied with the invariant culture, month first and on a 24-hour clock, so five past two
        /// in the afternoon is written with hour 14 and minute 05.
        /// </summary>
        private const string DATE_FORMAT = "MM/dd/yyyy HH:mm:ss";
        private const string WINDOWS_UPDATE_LOG = "Microsoft-Windows-WindowsUpdateClient/Operational";
        private const string AUTO_UPDATE_KEY = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\";

        /// <summary>
        /// winDtLastUpdate: the time (UTC, "MM/dd/yyyy HH:mm:ss") of the last Windows Update event 40,
        /// empty when there is none or the log cannot be read; winIDStatus: the raw AUOptions value
        /// ("4" = automatic), empty when not set.
        /// </summary>
        public SoftwareUpdatesInfo GetWindowsUpdateInformation()
        {
            SoftwareUpdatesInfo info = new SoftwareUpdatesInfo();
            info.winDtLastUpdate = string.Empty;
            info.winIDStatus = string.Empty;

            // string.Format fills both {0} placeholders with WINDOWS_UPDATE_LOG; the filter keeps
            // only event ID 40 with a creation time that is not in the future.
            string query = @"<QueryList>" +
              @"  <Query Id=""0"" Path=""{0}"">" +
              @"    <Select Path=""{0}"">" +
              @"        *[System[ " +
              @"         TimeCreated[timediff(@SystemTime) &gt;= 0] and EventID=40]]" +
              @"    </Select>" +
              @"  </Query>" +
              @"</QueryList>";
            try
            {
                using (EventLogReader reader = new global::Data.EventLogData().GetEventReader(WINDOWS_UPDATE_LOG, string.Format(query, WINDOWS_UPDATE_LOG)))
                {
                    // Every matching record is read, and each one that has a time overwrites the
                    // field, so the value left is that of the last record the reader returns.
                    EventRecord record = reader.ReadEvent();
                    while (record != null)
                    {
                        if (record.TimeCreated.HasValue)
                        {
                            info.winDtLastUpdate = record.TimeCreated.Value.ToUniversalTime().ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
                        }
                        record = reader.ReadEvent();
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged and not rethrown; winDtLastUpdate keeps either empty text
                // or the last time read before the failure, and the registry step below still
                // runs.
                ErrorHandler.getInstance().Handle(e);
            }

            using (RegistryKey autoUpdate = RegistryClass.GetRegistry(AUTO_UPDATE_KEY))
            {
                // A missing key leaves winIDStatus as empty text.
                if (autoUpdate != null)
                {
                    info.winIDStatus = Util.GetValue(autoUpdate.GetValue("AUOptions"));
                }
            }
            return info;
        }

        /// <summary>
        /// Adds the software-update tool's state, read by SoftwareUpdateBusiness.GetTVSUInformation,
        /// to the given object and returns it.
        /// </summary>
        public SoftwareUpdatesInfo GetTVSUInformation(SoftwareUpdatesInfo info)
        {
            Dictionary<string, string> tvsu = SoftwareUpdateBusiness.GetTVSUInformation();
            // An ERRO entry is only logged; the fields below are still filled, from defaults
            // wherever keys are absent.
            if (tvsu.ContainsKey("ERRO"))
            {
                Logger.getInstance().error("Reading the software-update tool failed:", tvsu["ERRO"]);
            }

            string value;
            // Missing keys fall back to "false" for tvsuInstalled and to empty strings for the
            // other two fields; the passed object itself is changed and returned.
            info.tvsuInstalled = tvsu.TryGetValue("tvsuInstalled", out value) ? value : "false";
            info.tvsuApp = tvsu.TryGetValue("tvsuApp", out value) ? value : string.Empty;
            info.tvsuDtLastUpdate = tvsu.TryGetValue("tvsuDtLastUpdate", out value) ? value : string.Empty;
            return info;
        }
    }
}
