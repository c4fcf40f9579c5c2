/*
 * Decides whether the predictive storage-monitoring screen may be shown and builds the list of
 * failing drives with their alerts. CheckPredictiveDisplayRules matches the machine's MTM against
 * remote allow and block lists and stores the outcome in settings. GetInfo then runs the
 * diagnostic CLI through UpdatePredictiveInformation, reads its JSON logs, keeps only failed
 * devices and attaches an alert and failed SMART attributes to each. GetReturnCode adds flags for
 * a hidden screen or an administrator block. GetMainAlert later chooses which device alert to
 * surface against the alerts already known.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Aspect;
using DataInterface;
using Entity;
using Entity.Attribute;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class PredictiveMonitorBusiness : MonitorAlertBusiness<PredictiveInfo, IPredictiveData>
    {
        /// <summary>
        /// Static, so every instance hands the same object to the base class through GetMyLock.
        /// </summary>
        private static object predictiveLock = new object();

        // This flag determines whether we need to show the predictive screen in the UI.
        private bool? showPredictiveScreen = null;
        /// <summary>
        /// Read lazily from GetInformation(false) on first use and cached afterwards; GetInfo
        /// overwrites the cache on each refresh.
        /// </summary>
        private bool ShowPredictiveScreen
        {
            get
            {
                if (showPredictiveScreen == null)
                    showPredictiveScreen = GetInformation(false).ShowPredictiveScreen;
                return showPredictiveScreen.Value;
            }
            set
            {
                showPredictiveScreen = value;
            }
        }

        public PredictiveMonitorBusiness(IDataFactory dataFactory)
            : base(dataFactory)
        {
            Data = dataFactory.GetPredictiveData();
        }

        protected override object GetMyLock()
        {
            return predictiveLock;
        }

        /// <summary>
        /// Returns the first device alert whose Id has no entry in alerts with RemindMeType above
        /// -1, or null if none qualifies or alerts is null. Because of the break, devices after the
        /// chosen one are never marked IsNewAlert.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, PredictiveInfo result)
        {
            Alert mainAlert = null;

            foreach (PredictiveDeviceInfo predictiveDeviceInfo in result.Devices)
            {
                if (predictiveDeviceInfo != null && predictiveDeviceInfo.Alert != null && alerts != null)
                {
                    // An alert whose Id does not appear in the known list is flagged as new.
                    if (!alerts.Any(a => StringUtil.Equals(a.Id, predictiveDeviceInfo.Alert.Id)))
                        predictiveDeviceInfo.Alert.IsNewAlert = true;

                    if (!alerts.Any(a => a.RemindMeType > -1 && StringUtil.Equals(a.Id, predictiveDeviceInfo.Alert.Id)))
                    {
                        mainAlert = predictiveDeviceInfo.Alert;
                        break;
                    }
                }
            }

            return mainAlert;
        }

        public override bool IsValid()
        {
            // All three must hold: the base check, the display rules stored for this MTM, and the
            // user's AlertPredictivePerformance setting.
            return base.IsValid() && ShowPredictiveScreen && new SettingsMonitorBusiness(DataFactory).GetInformation(true).AlertPredictivePerformance;
        }

        /// <summary>
        /// Returns the predictive flag
        /// </summary>
        /// <returns> predictive flag</returns>
        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Checkup_ShowPredictiveMonitoring;
        }

        private const int MAX_BUSY_CHECKS = 1;
        private const int NORMAL_WAIT_TIME = 120000;
        /// <summary>
        /// Runs the CLI only when no CLI process is running. Trace with MAX_BUSY_CHECKS = 1: if the
        /// CLI is busy on the first pass, the method sleeps two minutes and checks once more. If it
        /// is still busy, it returns false without running. If it is idle on either pass,
        /// busyChecks jumps past the limit, so the loop ends after this run.
        /// </summary>
        public bool UpdatePredictiveInformation(bool waitForCLI)
        {
            bool updatedInfo = false;

            try
            {
                int busyChecks = 0;

                do
                {
                    Process[] processes = Process.GetProcessesByName(DiagBusiness.GetCLIProcessName());

                    if (processes == null || processes.Length == 0)
                    {
                        busyChecks = MAX_BUSY_CHECKS + 1;

                        var settingsInfo = new SettingsMonitorBusiness(DataFactory).GetInformation();

                        // Even when the CLI is idle, nothing runs and false is returned unless
                        // predictive monitoring is enabled and the base check passes.
                        if (settingsInfo.PredictiveMonitoring && base.IsValid())
                        {
                            if (waitForCLI)
                                Util.RunApplicationReturnCode(new DiagBusiness().GetCLIPath(), "-Mpredictive -Tsmarttool", true);
                            else
                                Util.RunApplication(new DiagBusiness().GetCLIPath(), "-Mpredictive -Tsmarttool", true);

                            updatedInfo = true;
                        }
                    }
                    else
                    {
                        // Only the first busy check waits; a second busy result ends the loop at
                        // once.
                        if (busyChecks == 0)
                            Thread.Sleep(NORMAL_WAIT_TIME);
                    }

                    busyChecks++;

                } while (busyChecks <= MAX_BUSY_CHECKS);
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            return updatedInfo;
        }

        /// <summary>
        /// Returns whether this machine may show the predictive screen. On success, it persists the
        /// result and the request time so later calls can send that date with the request.
        /// </summary>
        public bool CheckPredictiveDisplayRules()
        {
            bool result = false;

            SettingsMonitorBusiness settingsMonitorBusiness = new SettingsMonitorBusiness(DataFactory);
            SettingsInfo settings = settingsMonitorBusiness.GetInformation();

            //skip this check if we are resetting cache. 
            if (!CacheManager.Current.IsResetingCache)
            {
                // A missing or unparsable stored date gives null, which also makes the 30-day
                // fallback below return false.
                DateTime? requestDate = Util.ConvertToDateDefaultCulture(settings.PredictiveRequestDate);

                try
                {
                    XmlDocument configData = Data.GetRemoteProductList(requestDate);

                    List<string> allowList = new List<string>();
                    List<string> blockList = new List<string>();

                    foreach (XmlNode mtmList in configData["predictive"]["storage"].GetElementsByTagName("mtmList"))
                    {
                        // A list is used only when its type is "white" or "black"; other types are
                        // ignored.
                        if (StringUtil.Equals(mtmList.Attributes["type"].InnerText, "white"))
                        {
                            foreach (XmlNode node in mtmList.ChildNodes)
                                allowList.Add(node.InnerText);
                            continue;
                        }

                        if (StringUtil.Equals(mtmList.Attributes["type"].InnerText, "black"))
                        {
                            foreach (XmlNode node in mtmList.ChildNodes)
                                blockList.Add(node.InnerText);
                        }
                    }

                    FPSMBiosInfo fpSMBios = new FPSMBiosMonitorBusiness(DataFactory).GetInformation();

                    // "*" becomes ".*" and the pattern is anchored, so entry "20AB*" matches MTM
                    // "20ABCD" but not "X20ABCD". A block-list match overrides an allow-list
                    // match.
                    result = allowList.Any(mtm => Regex.IsMatch(fpSMBios.MTM, "^" + mtm.Replace("*", ".*") + "$"));

                    if (result)
                        result = !blockList.Any(mtm => Regex.IsMatch(fpSMBios.MTM, "^" + mtm.Replace("*", ".*") + "$"));

                    settingsMonitorBusiness.SetSettingsValue("ShowPredictiveScreen", result ? "1" : "0");
                    settingsMonitorBusiness.SetSettingsValue("PredictiveRequestDate", Util.GetFormattedDate(DateTime.Now));
                }
                // Any other status, such as a server error, is handled by the generic catch below.
                catch (HttpRequestException httpException) when (httpException.StatusCode == 304 || httpException.StatusCode == 404)
                {
                    switch (httpException.StatusCode)
                    {
                        case 304: // Use local info, because the file was not modified
                            result = settings.ShowPredictiveScreen;
                            break;

                        case 404: // Remove setting, because the file was not found
                            settingsMonitorBusiness.SetSettingsValue("ShowPredictiveScreen", "0");
                            settingsMonitorBusiness.SetSettingsValue("PredictiveRequestDate", "");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Falls back to the stored value only while the last successful request is
                    // under 30 days old. A request 10 days ago keeps it; one 45 days ago gives
                    // false.
                    if (requestDate == null || (DateTime.Now - requestDate.Value).TotalDays > 30)
                        result = false;
                    else
                        result = settings.ShowPredictiveScreen;

                    ErrorHandler.getInstance().Handle(ex);
                }
            }
            else
            {
                result = settings.ShowPredictiveScreen;
            }

            return result;
        }

        /// <summary>
        /// Order matters: the display rules and ShowPredictiveScreen are set first, so
        /// GetReturnCode at the end sees the final value, including the debug-mode override.
        /// </summary>
        protected override PredictiveInfo GetInfo()
        {
            PredictiveInfo predictiveInfo = new PredictiveInfo();

            ShowPredictiveScreen = predictiveInfo.ShowPredictiveScreen = CheckPredictiveDisplayRules();

            bool isEnabled = (new SettingsMonitorBusiness(DataFactory)).GetInformation().PredictiveMonitoring;

            if (isEnabled)
            {
                //Check if Predictive Debug Mode is active
                bool predictiveDebugMode = new DebugMonitorBusiness(DataFactory).GetInformation().PredictiveDebugMode;
                // Debug mode skips the CLI run and forces the screen on, reporting the data as
                // updated.
                if (predictiveDebugMode)
                {
                    predictiveInfo.UpdatedInfo = true;
                    ShowPredictiveScreen = predictiveInfo.ShowPredictiveScreen = true;
                }
                else if (StaticFields.IsService)
                {
                    // The CLI is launched and awaited only when running as a service; other hosts
                    // just read whatever logs already exist.
                    predictiveInfo.UpdatedInfo = UpdatePredictiveInformation(true);
                }

                string predictiveLog = ErrorHandler.getInstance().TryExecute<string>(() => Data.ReadPredictiveLog());

                if (!string.IsNullOrEmpty(predictiveLog))
                {
                    predictiveInfo.Devices = ErrorHandler.getInstance().TryExecute<List<PredictiveDeviceInfo>>(
                        () => JsonUtil.FromJson<List<PredictiveDeviceInfo>>(predictiveLog), new List<PredictiveDeviceInfo>());

                    // Computed before filtering: an empty list, or one where every device is
                    // Unsupported, sets this flag.
                    if (predictiveInfo.Devices.Count == 0 || predictiveInfo.Devices.All(x => x.Status == PredictiveStatus.Unsupported))
                        predictiveInfo.OnlyUnsupportedDevices = true;
                    else
                        predictiveInfo.OnlyUnsupportedDevices = false;

                    // Only Failed devices remain, so every alert built below belongs to a failing
                    // drive.
                    predictiveInfo.Devices.RemoveAll(x => x.Status != PredictiveStatus.Failed);

                    //read detailed predictive data
                    string detailedPredictiveInfo = ErrorHandler.getInstance().TryExecute<string>(() => Data.ReadPredictiveDataLog());
                    // No fallback is passed, so a read or parse failure is expected to leave this
                    // null, which the null check below tolerates.
                    List<StorageDetailedPredictiveInfo> detailedPredictiveInfoList
                        = ErrorHandler.getInstance().TryExecute<List<StorageDetailedPredictiveInfo>>(() => JsonUtil.FromJson<List<StorageDetailedPredictiveInfo>>(detailedPredictiveInfo));

                    foreach (PredictiveDeviceInfo device in predictiveInfo.Devices)
                    {
                        device.Alert = GetAlert(device);

                        // The alert Id is the device UDI, so a drive absent from
                        // StaticFields.AlertsXML counts as new.
                        if ((device.Alert != null) && (StaticFields.AlertsXML != null) && (!StaticFields.AlertsXML.Any(a => StringUtil.Equals(a.Id, device.Alert.Id))))
                        {
                            device.Alert.IsNewAlert = true;
                        }

                        if (detailedPredictiveInfoList != null)
                        {
                            StorageDetailedPredictiveInfo deviceDetailedInfo = detailedPredictiveInfoList.FirstOrDefault(d => StringUtil.Equals(d.UDI, device.UDI));
                            if (deviceDetailedInfo != null)
                            {
                                // Builds "attribute=value/threshold" for each failed SMART
                                // attribute. Attribute 5 with value 90 and threshold 100 gives
                                // "5=90/100", and several entries are joined by commas.
                                var failedAttributes = deviceDetailedInfo.SmartAttributes.Where(a => StringUtil.Equals(a.Status, "Failed"))
                                        .Select(a => String.Format("{0}={1}/{2}", a.Attribute, a.Value, a.Threshold)).ToArray();
                                device.FailedAttributes = String.Join(",", failedAttributes);
                            }
                        }
                    }
                }
                else
                {
                    predictiveInfo.Devices = new List<PredictiveDeviceInfo>();

                    // A fresh CLI run that produced no log is treated as having found only
                    // unsupported devices.
                    if(predictiveInfo.UpdatedInfo)
                        predictiveInfo.OnlyUnsupportedDevices = true;
                }
            }

            GetReturnCode(predictiveInfo);

            return predictiveInfo;
        }

        /// <summary>
        /// The flags are ORed, so a hidden screen and an administrator block can both be reported
        /// together.
        /// </summary>
        private void GetReturnCode(PredictiveInfo predictiveInfo)
        {
            if (!predictiveInfo.ShowPredictiveScreen)
                predictiveInfo.ReturnCode |= PredictiveInfo.PredictiveInfoReturnCode.NOT_ALLOWED;

            if (!base.IsValid())
                predictiveInfo.ReturnCode |= PredictiveInfo.PredictiveInfoReturnCode.DISABLED_BY_ADMINISTRATOR;

            // Clears the INVALID bit, whether or not a failure bit was set above.
            predictiveInfo.ReturnCode &= ~PredictiveInfo.PredictiveInfoReturnCode.INVALID;
        }

        /// <summary>
        /// One alert per drive, keyed by UDI. RemindMeType -1 means this alert never matches the
        /// RemindMeType filter in GetMainAlert.
        /// </summary>
        public Alert GetAlert(PredictiveDeviceInfo predictiveDeviceInfo)
        {
            int remindMeType = -1; //default is no remindme value
            string category = "PredictivePerformance";

            return new Alert
            {
                Id = predictiveDeviceInfo.UDI,
                Category = category,
                Module = "predictiveScreen",
                ImgToken = "predictiveAlert",
                Ignored = false,
                Visible = true,
                TargetPipe = null,
                Menu = "checkup",
                Img = null,
                Title = "PredictiveMonitoringTitle",
                Description = "PredictiveMonitoringAlertDescription",
                Type = "NonCritical",
                RemindMeType = remindMeType
            };
        }
    }
}
