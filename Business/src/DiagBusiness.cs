/*
 * Runs an external diagnostic command-line tool and turns its text output into modules, devices
 * and tests, then runs diagnostics and forwards their output to socket proxies. Listing runs the
 * tool with the protocol flag and a list switch, then splits the output on ":::" fields and CRLF
 * lines. Loading devices and running a diagnostic both hold StaticFields.DiagSemaphore, with
 * StaticFields.RunningBusiness naming the holder. A newer GetInformation call sets the holder's
 * MustStopLoadingDevices so the older listing gives up. The tool's error log is read to derive the
 * last scan status, which feeds both GetLastScanInfo and the alert built by GetAlert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entity;
using Business.DataAccess.Interfaces;
using Data;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Management;
using System.Net;
using System.Threading;
using WindowsRegistry;
using Entity.Attribute;
using Aspect;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class DiagBusiness : Business<List<DiagnosticModule>, IData>
    {
        /// <summary>
        /// Set by a later GetInformation caller on another thread. GetCliInformation checks it
        /// between modules and GetDevices checks it between devices, and both then return null. It
        /// is volatile so that write is seen inside those loops.
        /// </summary>
        public volatile bool MustStopLoadingDevices;

        public DiagBusiness() { }

        /// <summary>
        /// Output events arrive on other threads, so the handlers take this lock to log and forward
        /// one line at a time.
        /// </summary>
        private object outputLock = new object();

        /// <summary>
        /// This field is static, so it is shared by all instances. StopDiag and StopDiagCLI act on
        /// whichever process any instance started last.
        /// </summary>
        private static Process cliProcess;
        /// <summary>
        /// Created in RunDiagAfterConnected. RunDiagFrontend and cli_frontendOutput write tool
        /// output to it, and the watcher thread reads abort commands from it.
        /// </summary>
        private SocketProxy frontendProxy;
        /// <summary>
        /// Keeps RunDiagFrontend's watcher thread polling. It is cleared after the tool exits.
        /// </summary>
        public bool cliProcessRun;
        /// <summary>
        /// Only StopDiag sets this, and nothing in this class resets it. When it is true,
        /// RunDiagFrontend sends LOG_ABORTED before "RETURN".
        /// </summary>
        private bool aborted;
        /// <summary>
        /// CLIOutputDataReceived forwards a line only when this is non-null.
        /// </summary>
        private static SocketProxy proxy = null;
        /// <summary>
        /// Makes the check and clear in ReleaseDiagSemaphore atomic, so two threads cannot both see
        /// RunningBusiness set and both release.
        /// </summary>
        private static object releaseDiagLock = new object();

        // Category types
        private const string VIDEO_CARD_MODULE = "video_card";
        /// <summary>
        /// For the motherboard module, GetDevices drops test lines that start with this prefix.
        /// </summary>
        private const string RTC_TEST = "TEST_MOTHERBOARD_RTC_TEST";
        /// <summary>
        /// For the optical_drive module, GetDevices keeps only test lines that start with this
        /// prefix.
        /// </summary>
        private const string OPTICAL_MOST_TEST = "TEST_MEDIA-LESS_OPTICAL_SELF-|TEST";
        /// <summary>
        /// Number of seconds GetModules allows when the request gives no positive timeout, counted
        /// from the request start, or from now when there is no request.
        /// </summary>
        private const int DEFAULT_FRONTEND_TIMEOUT = 300;
        /// <summary>
        /// GetModules runs the tool at most this many times while the output stays invalid.
        /// </summary>
        private const int MAX_TRIES_MODULE = 5;

        // CLI Parameters
        private static string PARAMETER_LSC_PROTOCOL_FORMAT = "--LSC";
        private static string PARAMETER_LIST_ALL_MODULES = "-A";
        private static string PARAMETER_LIST_ALL_TESTS = "-L";
        private static string PARAMETER_LIST_ALL_DEVICES = "-D";
        /// <summary>
        /// Written to the tool's standard input to cancel a run. The trailing newline submits it.
        /// </summary>
        private static string PARAMETER_CANCEL_DIAG = "A\n";

        // CLI Message Tokens
        private static string TOKEN_DISPLAY_NAME = "DISPLAY_NAME";
        /// <summary>
        /// A device property line starting with this is a test line. GetDevices and GetTests cut it
        /// off the front to form the test name.
        /// </summary>
        private static string TOKEN_TEST_START_STRING = "TEST_";

        public static bool hideRTC { get; set; }
        /// <summary>
        /// When true, GetModules drops the module whose token is video_card.
        /// </summary>
        public static bool hideVideoCard { get; set; }

        #region IData
        #region constant values
        // Category types
        //SelfTest (Tests)
        private const string MEMORY = "memory";
        private const string MOTHERBOARD = "motherboard";
        private const string OPTICAL_DRIVE = "optical_drive";
        private const string PCI_EXPRESS = "pci_express";
        private const string RAID = "raid";

        /// <summary>
        /// Compared with the lowercased module token. For these modules GetCliInformation moves the
        /// first device's tests onto the module itself, and it keeps the module even with no
        /// devices left.
        /// </summary>
        private readonly String[] NO_DEVICE_MODULES =
        { 
            MEMORY,
            MOTHERBOARD,            
            PCI_EXPRESS
        };
        // End Category types

        // Diagnostic Errors
        private const string DIAG_ERROR = "diagError";
        /// <summary>
        /// GetLastHardwareScanStatus returns this only when the error log file does not exist.
        /// </summary>
        private const string NEVER_RUN_DIAG = "neverRunDiag";
        private const string ALERT_DIAG_ERROR = "HardwareCheckAlertDescription";
        private const string ALERT_NEVER_RUN_DIAG = "HardwareCheckAlertNeverRun";
        // End Diagnostic Errors

        private const string LOG_FILE_NAME = "ldiag.log";
        private const string LOG_ERROR_FILE_NAME = "ldiag_errors.log";
        /// <summary>
        /// A static initializer, so it is read once when the class is first used.
        /// </summary>
        private static string LOG_DIRECTORY = Util.ProgramDataLDiagPath;

        private const string LOG_FAILURE = "FAILURE";
        private const string LOG_FAILURE_2 = "FAILED";
        private const string LOG_ABORTED = "ABORTED";
        private const string LOG_SUCCESS = "SUCCESS";

        private const string LOG_DIAG_ERROR = "diagError";
        private const string LOG_NEVER_RUN_DIAG = "neverRunDiag";
        /// <summary>
        /// Format of the second space-separated field of each error-log line. T and UTC are not
        /// format specifiers, so they are matched literally.
        /// </summary>
        private const string LOG_DATE_FORMAT = "yyyyMMddTHHmmssUTC";
        #endregion

        private static string LSC_APPLICATION_ID = "LSC.exe";
        private static string LSC_CLI_PROCESS_NAME = "lsc_cli";
        private static string LSC_HW_SCAN_ARGS = "-diag HWScan";
        private static string LSC_UPDATE_STATUS_ARGS = "-updatestatus";
        private static string LSC_REBOOT_COUNT_ARGS = "-rebootcount";
        private static string LSC_CAN_UPDATE_ARGS = "-canupdate";
        private static string LSC_DIAG_PREFIX = "-diag";
        private static string LSC_CULTURE_PREFIX = "-l";
        /// <summary>
        /// GetLSCPath reads the "Path" value under this key, trying the 64-bit registry view first
        /// and then the 32-bit view.
        /// </summary>
        private static string LSC_REG_KEY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LSC.exe";

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.Checkup_ShowHardwareScan;
        }

        /// <summary>
        /// Combines the last scan date from settings with the error-log status. A status of
        /// neverRunDiag or an empty status leaves ScanResult at its default value. ReturnCode flags
        /// are added with OR.
        /// </summary>
        public HWScanInfo GetLastScanInfo()
        {
            HWScanInfo toReturn = new HWScanInfo();

            SettingsMonitorBusiness smb = new SettingsMonitorBusiness(new DataFactory());
            SettingsInfo settings = smb.GetInformation(true);

            try
            {
                // If this parse fails, the error goes to ErrorHandler and LastScanDate stays
                // empty, which sets NEVER_EXECUTED below.
                toReturn.LastScanDate = Util.GetFormattedDate(Util.ConvertToDateDefaultCulture(settings.HardwareCheckLastScan));
            }
            catch (Exception ex)
            {
                ErrorHandler.getInstance().Handle(ex);
            }

            // Passing true makes SUCCESS and ABORTED come back as well, not only failures.
            string result = DiagBusiness.GetLastHardwareScanStatus(true);
            if(StringUtil.Equals(result, LOG_SUCCESS))
            {
                toReturn.ScanResult = HWScanResultCode.PASSED;
            }
            else if(StringUtil.Equals(result, LOG_ABORTED))
            {
                toReturn.ScanResult = HWScanResultCode.CANCELLED;
            }
            else if(StringUtil.Equals(result, LOG_DIAG_ERROR))
            {
                toReturn.ScanResult = HWScanResultCode.FAILED;
            }

            if(String.IsNullOrEmpty(toReturn.LastScanDate))
            {
                toReturn.ReturnCode |= HWScanInfo.HWScanReturnCode.NEVER_EXECUTED;
            }

            // This calls the base check, not the override below, so turning off the diagnostic
            // alert setting does not mark the scan as disabled by the administrator.
            if(!base.IsValid())
            {
                toReturn.ReturnCode |= HWScanInfo.HWScanReturnCode.DISABLED_BY_ADMINISTRATOR;
            }

            // Remove possible flags
            toReturn.ReturnCode &= ~HWScanInfo.HWScanReturnCode.INVALID;

            return toReturn;
        }

        /// <summary>
        /// Only the newest caller loads devices. Example: A is loading. B arrives, sets A's stop
        /// flag and waits. C arrives, sets the flag again and overwrites WaitingBusiness. A returns
        /// null and releases. Whichever of B or C wakes first, only C matches WaitingBusiness and
        /// loads; B releases and returns null.
        /// </summary>
        [CanExecute]
        public override List<DiagnosticModule> GetInformation()
        {
            List<DiagnosticModule> toReturn = null;

            // Asks the instance now listing devices to stop early, so this caller is not blocked
            // for its whole run.
            if(StaticFields.RunningBusiness != null)
            {
                Logger.getInstance().info("A DiagBusiness is already running. Setting it to stop loading devices.");
                StaticFields.RunningBusiness.MustStopLoadingDevices = true;
            }

            // Each new caller overwrites this value, so the last one to arrive wins.
            StaticFields.WaitingBusiness = this;
            Logger.getInstance().info("DiagBusiness waiting on semaphore for any DiagBusiness loading devices.");
            StaticFields.DiagSemaphore.WaitOne();
            Logger.getInstance().info("DiagBusiness done waiting on semaphore for any DiagBusiness loading devices.");
            // A later caller took over while this one waited, so this one passes the semaphore on
            // and returns null.
            if(this == StaticFields.WaitingBusiness)
            {
                Logger.getInstance().info("DiagBusiness start loading devices.");
                toReturn = GetCliInformation();
            }
            else
            {
                Logger.getInstance().info("This is not the last waiting DiagBusiness. Releasing semaphore");
                StaticFields.DiagSemaphore.Release();
            }
            return toReturn;
        }

        /// <summary>
        /// Must be called while holding DiagSemaphore; the finally block clears RunningBusiness and
        /// releases it. Returns null when the stop flag is seen or any exception occurs.
        /// </summary>
        private List<DiagnosticModule> GetCliInformation()
        {
            List<DiagnosticModule> result = null;

            try
            {
                // Made visible so that a later GetInformation can set this instance's stop flag.
                StaticFields.RunningBusiness = this;

                result = GetModules();

                foreach(DiagnosticModule d in result)
                {
                    if(!MustStopLoadingDevices)
                    {
                        // GetDevices returns null when stopped or when a display name is empty. In
                        // that case the hoisting check below is skipped.
                        d.children = GetDevices(d.Token);                    
                        // Example: the memory module with one device holding three tests ends up
                        // with those three tests on the module and no children.
                        if (NO_DEVICE_MODULES.Contains(d.Token.ToLowerInvariant()) && d.children != null && d.children.Count > 0)
                        {
                            d.diagnosticTests = d.children[0].diagnosticTests;
                            d.children.Clear();
                        }
                    }
                    else
                    {
                        Logger.getInstance().warn("MustStopLoadingDevices flag is true! Method returning null.");
                        return null;
                    }
                }
                // Loops by index because items are removed in place. The i-- keeps the element
                // that moves into slot i from being skipped.
                for(int i = 0; i < result.Count; i++)
                {
                    if(result[i].children != null)
                    {
                        result[i].children.RemoveAll(c => {
                            return c.diagnosticTests == null || c.diagnosticTests.Count == 0;
                        });
                    }

                    // && binds tighter than ||. A module with null children is always removed. A
                    // module with an empty list is removed only if it is not in NO_DEVICE_MODULES,
                    // which keeps modules whose tests were moved up.
                    if ( result[i].children == null || 
                         result[i].children.Count == 0 &&                         
                         !NO_DEVICE_MODULES.Contains(result[i].Token.ToLowerInvariant()))
                    {
                        result.RemoveAt(i);
                        i--;
                    }
                }

                return result;
            }
            catch(Exception e)
            {
                Logger.getInstance().error("An error occured when listing devices: " + e.Message);
                return null;
            }
            finally
            {                
                // Runs on every exit path, including the early null returns, so the semaphore
                // taken in GetInformation is released here.
                StaticFields.RunningBusiness = null;
                StaticFields.DiagSemaphore.Release();
            }
        }

        /// <summary>
        /// Always returns the current alert when there is one. IsNewAlert is set only when a
        /// non-null stored list has no alert with the same Id.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, List<DiagnosticModule> result)
        {
            Alert toReturn = GetAlert();

            if(toReturn != null && alerts != null && !alerts.Any(a => StringUtil.Equals(a.Id, toReturn.Id)))
            {
                toReturn.IsNewAlert = true;
            }

            return toReturn;
        }

        /// <summary>
        /// Returns the alert only if it is not stored yet (marked new), or if the stored copy has
        /// RemindMeType -1. Otherwise, and when either list is null, it returns null.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts)
        {
            Alert toReturn = null;

            Alert alert = GetAlert();
            Alert dbAlert = null;
            
            if(alert != null && alerts != null)
            {
                dbAlert = alerts.FirstOrDefault(a => StringUtil.Equals(a.Id, alert.Id));

                if(dbAlert == null)
                {
                    alert.IsNewAlert = true;
                    toReturn = alert;
                }
                else if(dbAlert.RemindMeType == -1) //Reset never shows alert
                {
                    toReturn = alert;
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Calls the status check with false, so the result is only diagError, neverRunDiag or
        /// empty. An alert is built only for the first two, with the type chosen by which one it
        /// was.
        /// </summary>
        public Alert GetAlert()
        {
            Alert toReturn = null;

            String result = GetLastHardwareScanStatus(false);

            bool diag_error = StringUtil.Equals(result, DIAG_ERROR);
            bool never_run_diag = StringUtil.Equals(result, NEVER_RUN_DIAG);

            if(diag_error || never_run_diag)
            {
                toReturn = new Alert();
                toReturn.Id = "DiagnosticPerformance";
                toReturn.Title = "HardwareCheckAlertTitle";
                toReturn.Category = "DiagnosticPerformance";
                if(diag_error)
                {
                    toReturn.Description = ALERT_DIAG_ERROR;
                    toReturn.Type = "Critical";
                }
                else
                {
                    toReturn.Description = ALERT_NEVER_RUN_DIAG;
                    toReturn.Type = "NonCritical";
                }
                toReturn.Module = "hardwareCheckScreen";
                toReturn.Menu = "checkup";
                toReturn.TargetPipe = null;
                toReturn.Ignored = false;
                toReturn.Visible = true;
                toReturn.ImgToken = "diagAlert";
            }

            return toReturn;
        }

        /// <summary>
        /// Uses field 0 of each log line as a run identifier, field 1 as the timestamp and field 4
        /// as the status. The first pass finds the identifier of the newest line. The second pass
        /// checks every line with that identifier. Example: "r1 t1 ... SUCCESS" and "r2 t2 ...
        /// FAILED", with t2 later, gives diagError. When searchAllStatus is false, a run that did
        /// not fail gives an empty string.
        /// </summary>
        public static String GetLastHardwareScanStatus(bool searchAllStatus)
        {
            String result = String.Empty;
            string fullText = String.Empty;

            if(File.Exists(Path.Combine(LOG_DIRECTORY, LOG_ERROR_FILE_NAME)))
            {
                fullText = File.ReadAllText(Path.Combine(LOG_DIRECTORY, LOG_ERROR_FILE_NAME));

                // Only \r\n separates entries. Empty pieces, such as the one after a final CRLF,
                // are skipped in both passes.
                string[] lines = Regex.Split(fullText, "\r\n");
                string[] aux;
                DateTime? last = null;

                DateTime current = DateTime.Now;
                String lastTime = String.Empty;

                foreach(string s in lines)
                {
                    if(!String.IsNullOrEmpty(s))
                    {
                        aux = s.Split(' ');
                        // Each non-empty line needs a timestamp in LOG_DATE_FORMAT in field 1, and
                        // at least five fields for the second pass. Otherwise the exception goes
                        // up to the caller.
                        current = DateTime.ParseExact(aux[1], LOG_DATE_FORMAT, null);
                        // Uses strictly greater, so when timestamps tie, the identifier of the
                        // first line seen is kept.
                        if(!last.HasValue || current > last.Value)
                        {
                            last = current;
                            lastTime = aux[0];
                        }
                    }
                }

                String time;
                foreach(string s in lines)
                {
                    if(!String.IsNullOrEmpty(s))
                    {
                        aux = s.Split(' ');
                        time = aux[0];
                        if(StringUtil.Equals(lastTime, time))
                        {
                            // A failure wins over any other status from the same run, whatever the
                            // line order, because it overwrites the result and stops the loop.
                            if(StringUtil.Equals(aux[4], LOG_FAILURE) || StringUtil.Equals(aux[4], LOG_FAILURE_2))
                            {
                                result = LOG_DIAG_ERROR;
                                //Break in order to return a failure as soon as possible
                                break;
                            }
                            else if(searchAllStatus)
                            {
                                if(StringUtil.Equals(aux[4], LOG_SUCCESS))
                                    result = LOG_SUCCESS;
                                else if(StringUtil.Equals(aux[4], LOG_ABORTED))
                                    result = LOG_ABORTED;
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing file is the only way to get NEVER_RUN_DIAG. An existing empty file
                // gives an empty string.
                result = NEVER_RUN_DIAG;
            }

            return result;
        }

        /// <summary>
        /// One separator anywhere is enough, so output where only some lines are well-formed still
        /// counts as valid.
        /// </summary>
        private bool IsCliModulesResultValid(string output)
        {
            // this checks a string for the pattern "XXXXX:::XXXXX"
            if(String.IsNullOrEmpty(output))
            {
                return false;
            }

            Regex r = new Regex(":::");
            return r.IsMatch(output);
        }

        /// <summary>
        /// Builds a deadline and then runs the tool until the output is valid. Example: a request
        /// that started with RequestTimeout 120 gets start + 120 s. With 0, or with no request
        /// information, it gets 300 s.
        /// </summary>
        public List<DiagnosticModule> GetModules()
        {
            DateTime requestTimeoutLimit;
            
            if(StaticFields.CurrentRequestInformation != null)
            {
                requestTimeoutLimit = StaticFields.CurrentRequestInformation.StartTime;
                
                Logger.getInstance().info("Request start time:", requestTimeoutLimit.ToString("hh:MM:ss"),
                                          "Now:", DateTime.Now.ToString("hh:MM:ss"));

                if(StaticFields.CurrentRequestInformation.RequestTimeout > 0)
                {
                    Logger.getInstance().info("Request Timeout:", StaticFields.CurrentRequestInformation.RequestTimeout);
                    requestTimeoutLimit = requestTimeoutLimit.AddSeconds(StaticFields.CurrentRequestInformation.RequestTimeout);
                }
                else
                {
                    Logger.getInstance().warn("Request Timeout:", DEFAULT_FRONTEND_TIMEOUT, "(Default)");
                    requestTimeoutLimit = requestTimeoutLimit.AddSeconds(DEFAULT_FRONTEND_TIMEOUT);
                }
            }
            else
            {
                Logger.getInstance().warn("Request Timeout:", DEFAULT_FRONTEND_TIMEOUT, "(Default)");
                requestTimeoutLimit = DateTime.Now.AddSeconds(DEFAULT_FRONTEND_TIMEOUT);
            }

            List<DiagnosticModule> result = new List<DiagnosticModule>();
            string output = null;
            int tries = 1;

            // After 5 tries discard this try, it's probably a severe error regarding CLI
            do
            {
                output = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LSC_PROTOCOL_FORMAT + " " + PARAMETER_LIST_ALL_MODULES);
                Logger.getInstance().info("Tried to get modules from CLI. Try number:", tries, "Seconds left before timeout:", 
                                          (requestTimeoutLimit - DateTime.Now).TotalSeconds, "Returned:", output ?? "NULL");
            }
            // Stops on valid output, on a passed deadline, or after the fifth attempt. tries++
            // compares before it increments, so attempts 1 to 5 run. The deadline is checked only
            // between attempts, so one attempt can run past it.
            while(!IsCliModulesResultValid(output) && 
                 DateTime.Now <= requestTimeoutLimit && 
                 tries++ < MAX_TRIES_MODULE);

            // Output that is still invalid after the retries is parsed anyway. Lines without
            // exactly one ":::" are skipped, and "name:::memory" gives the token "memory".
            if(!String.IsNullOrEmpty(output))
            {
                string[] lines = output.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach(string s in lines)
                {
                    if(!String.IsNullOrEmpty(s))
                    {
                        string[] aux = s.Split(new string[] { ":::" }, StringSplitOptions.None);
                        if(aux.Length == 2)
                        {
                            if(hideVideoCard && StringUtil.Equals(aux[1], VIDEO_CARD_MODULE))
                            {
                                Logger.getInstance().info("Hiding video card module");
                            } else {
                                DiagnosticModule dm = new DiagnosticModule();
                                dm.Token = aux[1];
                                result.Add(dm);
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.getInstance().error("Unknown error loading modules from CLI.");
            }

            return result;
        }

        /// <summary>
        /// Output is split into device blocks on "ID:::" at the start or after a line break. The
        /// first line of a block is the device Id, DISPLAY_NAME lines set the name, and enabled
        /// TEST_ lines become tests. The method returns null when stopped or when any display name
        /// is empty.
        /// </summary>
        public List<DiagnosticDevice> GetDevices(String moduleToken)
        {
            List<DiagnosticDevice> result = new List<DiagnosticDevice>();

            String output = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LSC_PROTOCOL_FORMAT + " -M" + (moduleToken ?? String.Empty) + " " + PARAMETER_LIST_ALL_DEVICES);
            // The pattern has a capturing group, so Regex.Split also returns the matched
            // separators, such as empty or newline pieces. The Trim check below skips them.
            String[] devices = Regex.Split(output, "(^|[\\r\\n]{1,2})ID:::");

            foreach(String device in devices)
            {
                if(device != null && device.Trim() != String.Empty)
                {
                    if (!MustStopLoadingDevices)
                    {
                        DiagnosticDevice d = new DiagnosticDevice();
                        d.Token = moduleToken;
                        d.diagnosticTests = new List<DiagnosticTest>();

                        // Splits on Environment.NewLine and drops empty entries, so the leftover
                        // line breaks between blocks do not create properties.
                        String[] properties = device.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        if(properties != null && properties.Length > 0)
                        {
                            d.Id = properties[0];
                            foreach(String property in properties)
                            {
                                // Matches the uppercased line anywhere, not only at its start. The
                                // continue keeps a display-name line from also being read as a
                                // test.
                                if(StringUtil.ToUpper(property).Contains(TOKEN_DISPLAY_NAME))
                                {
                                    String[] aux = property.Split(new string[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);
                                    if(aux.Length > 1 && aux[1].Length > 0)
                                    {
                                        d.DisplayName = aux[1];
                                        continue;
                                    }
                                    else
                                    {
                                        // One empty display name discards this module's whole
                                        // device list, not only this device.
                                        return null;
                                    }
                                }
                                if(StringUtil.StartsWith(property,TOKEN_TEST_START_STRING))
                                {
                                    String[] test = property.Split(new string[] { ":::" }, StringSplitOptions.RemoveEmptyEntries);
                                    // Fields 0 to 2 are the name, id and alias. Field 3 must be
                                    // exactly "1" for the test to be listed.
                                    if(test.Length >= 4 && StringUtil.Equals(test[3], "1"))
                                    {
                                        switch(moduleToken.ToLowerInvariant())
                                        {
                                            case OPTICAL_DRIVE:
                                                if(!StringUtil.StartsWith(property, OPTICAL_MOST_TEST))
                                                {
                                                    Logger.getInstance().info("Hiding optical test: " + test[0].Substring(TOKEN_TEST_START_STRING.Length));
                                                    // Inside the switch, continue moves to the next
                                                    // property of the foreach, skipping this test.
                                                    continue;
                                                }
                                                break;
                                            case MOTHERBOARD:
                                                if(StringUtil.StartsWith(property, RTC_TEST))
                                                {
                                                    Logger.getInstance().info("Hiding RTC Test");
                                                    continue;
                                                }
                                                break;
                                            default: break;
                                        }
                                        // Pattern to search for .2. (in order to deduce the type of the test
                                        // based on the test ID); motherboard tests are always of type Q
                                        string testPattern = "\\.2\\.";
                                        // Example: id "1.2.3" in a non-motherboard module gives
                                        // "E", id "1.1.3" gives "Q", and every motherboard test
                                        // gives "Q".
                                        string testType = !StringUtil.Equals(moduleToken.ToLowerInvariant(), MOTHERBOARD) && System.Text.RegularExpressions.Regex.IsMatch(test[1], testPattern) ? "E" : "Q";
                                        DiagnosticTest dt = new DiagnosticTest() { Name = test[0].Substring(TOKEN_TEST_START_STRING.Length), Id = test[1], Alias = test[2], Token = moduleToken, TestType = testType };                                        
                                        d.diagnosticTests.Add(dt);
                                    }
                                }
                            }
                        }

                        // Ignore devices without tests
                        if (d.diagnosticTests != null && d.diagnosticTests.Count > 0)
                        {
                            result.Add(d);
                        }
                    }
                    else
                    {
                        Logger.getInstance().warn("MustStopLoadingDevices flag is true! Method returning null.");
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each non-empty line is split on ":::", and fields 0 and 1 become the name and id. A line
        /// without the separator throws. For the "storage" token, only ids in the list below are
        /// kept.
        /// </summary>
        public List<DiagnosticTest> GetTests(String moduleToken)
        {
            List<DiagnosticTest> result = new List<DiagnosticTest>();

            String output = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LSC_PROTOCOL_FORMAT + " -M" + moduleToken + " " + PARAMETER_LIST_ALL_TESTS);
            
            String[] tests = output.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            string[] storageTestToBeRun = new string[]{ "1.1.1", "1.1.2", "1.1.3", "1.1.4", "1.1.5", "1.1.6" };

            foreach(String test in tests)
            {
                if(!String.IsNullOrEmpty(test))
                {
                    String[] properties = test.Split(new string[] { ":::" }, StringSplitOptions.None);
                    DiagnosticTest d = new DiagnosticTest();
                    d.Name = properties[0];
                    d.Id = properties[1];
                    d.Token = moduleToken;

                    if (StringUtil.Equals(d.Token, "storage"))
                    {
                        if (storageTestToBeRun.Contains(d.Id))
                        {
                            result.Add(d);
                        }
                    }
                    else
                    {
                        result.Add(d);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the tool once for the module list and then once per module.
        /// </summary>
        public List<DiagnosticTest> GetAllTests()
        {
            List<DiagnosticModule> modules = GetModules();
            List<DiagnosticTest> result = new List<DiagnosticTest>();

            foreach(DiagnosticModule d in modules)
            {
                result.AddRange(GetTests(d.Token));
            }

            return result;
        }

        [LogAspect]
        public List<DiagnosticDevice> GetAllDevices()
        {
            // GetModules already applies hideVideoCard, so a hidden module is left out here too.
            List<DiagnosticModule> modules = GetModules();
            List<DiagnosticDevice> result = new List<DiagnosticDevice>();

            foreach(DiagnosticModule d in modules)
            {
                // Case-insensitive compare: every module but "memory" is included. A module whose
                // devices come back as null adds none.
                if(String.Compare(d.Token, "Memory", true) != 0)
                {
                    result.AddRange(this.GetDevices(d.Token) ?? new List<DiagnosticDevice>());
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the tool without waiting and replaces the shared static process. Each output line
        /// goes to CLIOutputDataReceived.
        /// </summary>
        private void StartCliProcess(String parameters)
        {
            String path = GetCLIPath();

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = path;
            startInfo.Arguments = PARAMETER_LSC_PROTOCOL_FORMAT + " " + parameters;
            startInfo.Verb = "runas";

            cliProcess = new Process();
            cliProcess.StartInfo = startInfo;
            cliProcess.StartInfo.UseShellExecute = false;
            cliProcess.StartInfo.RedirectStandardOutput = true;
            cliProcess.StartInfo.RedirectStandardInput = true;
            cliProcess.StartInfo.RedirectStandardError = true;
            cliProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            cliProcess.OutputDataReceived += CLIOutputDataReceived;

            cliProcess.Start();

            // BeginOutputReadLine must be called after Start. The events then fire on pool
            // threads, which is why the handler locks.
            cliProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// Unsubscribes itself so it runs once. It blocks until the shared process exits, then
        /// sends "RETURN" and disposes the proxy.
        /// </summary>
        void proxy_ServerConnected(object sender, EventArgs e)
        {
            proxy.ServerConnected -= proxy_ServerConnected;
            cliProcess.WaitForExit();
            proxy.WriteLine("RETURN");
            proxy.Dispose();
        }

        /// <summary>
        /// Takes the semaphore and opens a loopback listener. It returns the listener's port, or 0
        /// on failure, in which case it releases the semaphore. A background thread waits for the
        /// frontend to connect and then runs RunDiagFrontend. From then on, the semaphore is
        /// released by that run or by an error or connection-error handler.
        /// </summary>
        public int RunDiagAfterConnected(String parameters)
        {
            // Does not set MustStopLoadingDevices, so this waits until any device listing
            // finishes.
            StaticFields.DiagSemaphore.WaitOne();
            StaticFields.RunningBusiness = this;

            // Port 0 lets the operating system choose a free port. StartTCPListener returns the
            // one actually used.
            IPEndPoint diagEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0);
            frontendProxy = SocketProxy.getInstance(diagEndPoint);

            int port = 0;
            try
            {
                port = frontendProxy.StartTCPListener();
            }
            catch(Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            if (port != 0)
            {
                ThreadStart connectionThread = () =>
                    {
                        EventHandler handler = null;
                        // Unsubscribes first, so a second connection event cannot start a second
                        // run.
                        handler = (s, e) =>
                        {
                            frontendProxy.ServerConnected -= handler;
                            try
                            {
                                RunDiagFrontend(parameters);
                            }
                            catch (Exception ex)
                            {
                                // RunDiagFrontend releases the semaphore at its own end. Here it
                                // is released only when the run throws.
                                ReleaseDiagSemaphore();
                                ErrorHandler.getInstance().Handle(ex);
                            }
                        };
                        frontendProxy.ServerConnected += handler;

                        EventHandler connectionErrorHandler = null;
                        connectionErrorHandler = (s, e) =>
                        {
                            frontendProxy.ConnectionError -= connectionErrorHandler;
                            ReleaseDiagSemaphore();
                        };
                        frontendProxy.ConnectionError += connectionErrorHandler;

                        try
                        {
                            frontendProxy.ServerStart(true);
                        }
                        catch (Exception e)
                        {
                            // A failure while starting the server releases the semaphore, so the
                            // next caller is not blocked.
                            ReleaseDiagSemaphore();
                            ErrorHandler.getInstance().Handle(e);
                        }
                    };
                new Thread(connectionThread).Start();
            }
            else
            {
                ReleaseDiagSemaphore();
            }

            return port;
        }

        /// <summary>
        /// Starts the tool, streams its output to the frontend, and watches the frontend for an
        /// abort. After the tool exits it sends the optional ABORTED line and "RETURN", closes the
        /// client, stops the watcher and releases the semaphore.
        /// </summary>
        void RunDiagFrontend(String parameters)
        {
            String path = GetCLIPath();
            String directory = new DirectoryInfo(path).Parent.FullName;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = path;
            startInfo.Arguments = PARAMETER_LSC_PROTOCOL_FORMAT + " " + parameters;
            startInfo.WorkingDirectory = directory;
            startInfo.CreateNoWindow = true;

            cliProcess = new Process();
            cliProcess.StartInfo = startInfo;
            cliProcess.StartInfo.UseShellExecute = false;
            cliProcess.StartInfo.RedirectStandardOutput = true;
            cliProcess.StartInfo.RedirectStandardInput = true;
            cliProcess.StartInfo.RedirectStandardError = true;
            cliProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            cliProcess.OutputDataReceived += cli_frontendOutput;

            cliProcessRun = true;
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    while (cliProcessRun && !cliProcess.HasExited)
                    {
                        if (frontendProxy != null)
                        {
                            String command = frontendProxy.ReadLine();
                            // Any line containing "A" counts as an abort. StopDiagCLI does not set
                            // aborted, so an abort sent from the frontend produces no LOG_ABORTED
                            // line.
                            if (!String.IsNullOrEmpty(command) && command.Contains("A"))
                            {
                                Logger.getInstance().info("Received Abort command");
                                StopDiagCLI();
                                break;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                }
                Logger.getInstance().info("Thread closed");
            }));
            // The process is started before the watcher thread, because reading HasExited on a
            // process that has not started throws.
            cliProcess.Start();
            t.Start();
            cliProcess.BeginOutputReadLine();
            // A WaitForExit call with no timeout also waits for the asynchronous output to finish.
            // This way all lines are forwarded before "RETURN".
            cliProcess.WaitForExit();
            Logger.getInstance().info("CLI closed");
            cliProcessRun = false;
            // After Close, reading HasExited would throw. Clearing cliProcessRun first usually
            // ends the loop by the flag, and the loop also catches exceptions.
            cliProcess.Close();
            if (aborted)
            {
                frontendProxy.WriteLine(LOG_ABORTED);
            }
            frontendProxy.WriteLine("RETURN");
            frontendProxy.ClientClose();
            try
            {
                // Waits up to 5 seconds for the watcher, which may still be blocked in ReadLine,
                // before aborting it.
                t.Join(5000);
                if (t != null && t.IsAlive)
                {
                    Logger.getInstance().info("Unusual behavior, thread is stuck");
                    t.Abort();
                }
            }
            catch(Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            Logger.getInstance().info("Successfully finished diag");
            // The guard in ReleaseDiagSemaphore makes this a no-op if an error path has already
            // released.
            ReleaseDiagSemaphore();
        }

        /// <summary>
        /// A synchronous run that blocks until the tool exits. It does not touch the semaphore.
        /// Output goes to the log, to the current hardware-scan proxy and to the console.
        /// </summary>
        public void RunDiag(String parameters)
        {
            String path = GetCLIPath();
            String directory = new DirectoryInfo(path).Parent.FullName;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = path;
            startInfo.Arguments = PARAMETER_LSC_PROTOCOL_FORMAT + " " + parameters;
            startInfo.WorkingDirectory = directory;

            cliProcess = new Process();
            cliProcess.StartInfo = startInfo;
            cliProcess.StartInfo.UseShellExecute = false;
            cliProcess.StartInfo.RedirectStandardOutput = true;
            cliProcess.StartInfo.RedirectStandardInput = true;
            cliProcess.StartInfo.RedirectStandardError = true;
            cliProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            cliProcess.OutputDataReceived += cliProcess_OutputDataReceived;

            cliProcess.Start();
            cliProcess.BeginOutputReadLine();
            cliProcess.WaitForExit();
        }

        /// <summary>
        /// A null Data value marks end of output. It is logged but not forwarded.
        /// </summary>
        protected void CLIOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock(outputLock)
            {
                Logger.getInstance().info(e.Data);
                if (proxy != null && !String.IsNullOrEmpty(e.Data))
                {
                    proxy.WriteLine(e.Data);
                }
            }
        }

        /// <summary>
        /// Forwards every line, including the null end-of-output value, to the frontend proxy.
        /// </summary>
        protected void cli_frontendOutput(object sender, DataReceivedEventArgs e)
        {
            lock(outputLock)
            {
                Logger.getInstance().info(e.Data);
                frontendProxy.WriteLine(e.Data);
            }
        }

        /// <summary>
        /// Settings are read again on every call, so a change to the alert setting takes effect
        /// right away.
        /// </summary>
        public override bool IsValid()
        {
            return base.IsValid() && new SettingsMonitorBusiness(new DataFactory()).GetInformation(true).AlertDiagnosticPerformance;
        }

        protected void cliProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {   
            lock(outputLock)
            {
                Logger.getInstance().info(e.Data);

                // The endpoint is read for each line, so a proxy set during the run starts
                // receiving from that point.
                IPEndPoint remote_endpoint = SocketProxy.CURRENT_HW_SCAN_ENDPOINT;
                if(remote_endpoint != null)
                {
                    SocketProxy.getInstance(remote_endpoint).WriteLine(e.Data);
                }

                Console.WriteLine(e.Data);
            }
        }

        /// <summary>
        /// Asks the running tool to cancel without setting aborted. The guards skip a missing
        /// process or one that has already exited.
        /// </summary>
        public void StopDiagCLI()
        {
            if(cliProcess != null && !cliProcess.HasExited && cliProcess.StandardInput != null)
            {
                cliProcess.StandardInput.Write(PARAMETER_CANCEL_DIAG);
            }
        }
        
        /// <summary>
        /// Same as StopDiagCLI but also sets aborted. Only this instance's RunDiagFrontend reads
        /// that flag, while the process itself is shared.
        /// </summary>
        public void StopDiag()
        {
            if(cliProcess != null && !cliProcess.HasExited && cliProcess.StandardInput != null)
            {
                aborted = true;
                cliProcess.StandardInput.Write(PARAMETER_CANCEL_DIAG);
            }
        }

        public void frontendCli_Exited(Object sender, EventArgs e)
        {
            Logger.getInstance().warn("RETURN");
        }

        public void cliProcess_Exited(Object sender, EventArgs e)
        {
            Logger.getInstance().info("CLI Aborted and Exited");
        }

        /// <summary>
        /// Looks at each string GetRunningProcessInformation returns for LSC_APPLICATION_ID. A diag
        /// instance stops the loop. An instance matching the culture prefix starts a scan. An
        /// update-related instance is waited on before a scan starts. With nothing running, nothing
        /// happens, and several matches can start several scans.
        /// </summary>
        public void RunHardwareScan()
        {
            ProcessBusiness processBusiness = new ProcessBusiness();
            List<string> names = processBusiness.GetRunningProcessInformation(LSC_APPLICATION_ID);
            foreach(string name in names)
            {
                if(name.Contains(LSC_DIAG_PREFIX))
                {
                    //Diag is running, cannot restart
                    break;
                }
                else if(name.Contains(LSC_CULTURE_PREFIX))
                {
                    Util.RunApplication(GetLSCPath(), LSC_HW_SCAN_ARGS, false);
                }
                else if(name.Contains(LSC_UPDATE_STATUS_ARGS) || name.Contains(LSC_REBOOT_COUNT_ARGS) || name.Contains(LSC_CAN_UPDATE_ARGS))
                {
                    Process[] processes = null;
                    // GetProcessesByName takes the name without the extension.
                    processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(LSC_APPLICATION_ID));
                    if(processes != null && processes.Length > 0)
                    {
                        // Waits without a timeout, and only for the first process found.
                        processes[0].WaitForExit();
                    }
                    Util.RunApplication(GetLSCPath(), LSC_HW_SCAN_ARGS, false);
                }
            }
        }

        // http://stackoverflow.com/questions/5096906/c-sharp-get-optical-drive-status-is-it-empty-or-not
        public bool IsOpticalDriveBusy()
        {
            bool result = false;

            try
            {
                SelectQuery query = new SelectQuery("select Access from win32_logicaldisk where drivetype=5");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                foreach(ManagementObject drive in searcher.Get())
                {
                    if(drive["Access"] != null)
                    {
                        result = true;
                    } 
                }
            }
            catch
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Example: a registry path "C:\X" on a 64-bit machine gives
        /// "C:\X\App\ldiag\x64\lsc_cli.exe".
        /// </summary>
        public String GetCLIPath()
        {
            String result = string.Empty;

            MachineMonitorBusiness machineMonitorBusiness = new MachineMonitorBusiness(new DataFactory());
            // Is64Bits decides whether the x64 or the x86 folder is used.
            bool is64BitProcess = machineMonitorBusiness.Is64Bits();

            result = GetLSCPath();
            result = Path.Combine(result, "App\\ldiag\\" + (is64BitProcess ? "x64" : "x86") + @"\" + GetCLIProcessName() + ".exe");

            return result;
        }

        public static string GetCLIProcessName()
        {
            return LSC_CLI_PROCESS_NAME;
        }

        /// <summary>
        /// Tries the 64-bit registry view first and falls back to the 32-bit view only when the
        /// first result is null or empty.
        /// </summary>
        private String GetLSCPath()
        {
            String result = string.Empty;
            result = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, LSC_REG_KEY_PATH, "Path");
            if (string.IsNullOrEmpty(result))
            {
                result = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, LSC_REG_KEY_PATH, "Path");
            }

            return result;
        }

        /// <summary>
        /// Static, so any thread can end the current holder's claim. It releases only when
        /// RunningBusiness is set and clears it in the same locked step, so a repeated call finds
        /// it null and does nothing.
        /// </summary>
        public static void ReleaseDiagSemaphore()
        {
            lock(releaseDiagLock)
            {
                if (StaticFields.RunningBusiness != null)
                {       
                    StaticFields.RunningBusiness = null;
                    StaticFields.DiagSemaphore.Release();
                }            
            }
        }

        #endregion
    }
}
