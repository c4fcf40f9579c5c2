/*
 * Builds the software update status for Windows Update and for TVSU, turns it into alerts and
 * picks one alert to show. GetInformation first fetches Windows Update data and then passes that
 * result on to be extended with TVSU data. GetAlert derives alerts from the last update dates and
 * status, alerts not yet seen are flagged against StaticFields.AlertsXML, and SetReturnCode adds
 * flags. GetMainAlert then chooses among those alerts using the caller's list. The static PathTVSU
 * and GetTVSUInformation read the registry directly and are not called by the instance methods
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspect;
using Entity;
using Entity.Attribute;
using Business.DataAccess;
using Business.DataAccess.Interfaces;
using WindowsRegistry;
using System.IO;
using Microsoft.Win32;
using System.Globalization;
using System.Diagnostics;

namespace Business
{
    /// <summary>
    /// Software Update Business
    /// </summary>
    [LogAspect]
    [CanExecute]
    public class SoftwareUpdateBusiness : Business<SoftwareUpdatesInfo, ISoftwareUpdateData>
    {        
        [Obsolete]
        public const string PathPreLoadTVSU = @"C:\swtools\readyapps\tvsu\";

        private const string DEFAULT_CULTURE_INFO = "en-US";

        // Notification Alert From Metadata for Windows Update SoftWare (static strings):
        private const string ALERT_WU_AUTOMATIC_UPDATE_DISABLED = "SoftwareUpdateNoAutomaticUpdate";
        private const string ALERT_WU_NEVER_UPDATED             = "SoftwareUpdateNeverUpdate_WU";
        private const string ALERT_WU_30                        = "SoftwareUpdate30days_WU";
        private const string ALERT_WU_60                        = "SoftwareUpdate60days_WU";

        // Notification Alert From Metadata for ThinkVantage System Update SoftWare (static strings):
        private const string ALERT_TVSU_NOT_INSTALLED           = "SoftwareUpdateNotInstaledTVSU";
        private const string ALERT_TVSU_NEVER_UPDATED           = "SoftwareUpdateNeverUpdate";
        private const string ALERT_TVSU_30                      = "SoftwareUpdate30days_TVSU";
        private const string ALERT_TVSU_60                      = "SoftwareUpdate60days_TVSU";

        public SoftwareUpdateBusiness()
        {
            // Sets the data source to SoftwareUpdateData directly; the other overload accepts any
            // ISoftwareUpdateData through the base constructor.
            dataAccess = new SoftwareUpdateData();
        }

        public SoftwareUpdateBusiness(ISoftwareUpdateData data) : base(data)
        {
        }

        public override CustomFlagsEnum GetFlag()
        {
            return CustomFlagsEnum.System_ShowSoftwareUpdates;
        }
        
        /// <summary>
        /// Marks each alert whose Id is missing from alerts as new. It then picks the first
        /// Critical alert that has no entry with the same Id and RemindMeType above -1, or else the
        /// first such non-critical alert. For example, with [NonCritical WU, Critical TVSU] and no
        /// reminders, the TVSU alert is returned. If alerts is null, nothing is marked and null is
        /// returned. The break also stops later alerts from being marked new.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, SoftwareUpdatesInfo result)
        {
            Alert alertToShow = null;
            if( (result != null) && (result.Alerts != null) )  
            {
                foreach (var alert in result.Alerts)
                {
                    if (alerts != null)
                    {
                        if (!alerts.Any(a => a.Id == alert.Id))
                        {
                            alert.IsNewAlert = true;
                        }
                    }
                    if (alerts != null)
                    {
                        if (!alerts.Any(a => a.RemindMeType > -1 && a.Id == alert.Id))
                        {
                            if (alert.Type == "Critical")
                            {
                                alertToShow = alert;
                                break;
                            }
                            else
                            {
                                if (alertToShow == null)
                                {
                                    alertToShow = alert;
                                }
                            }
                        }
                    }                    
                }
            }
            return alertToShow;
        }

        /// <summary>
        /// Get all ready information about ThinkVantage System Update SoftWare
        /// </summary>
        /// <returns>Dictionary with ThinkVantage System Update SoftWare information.</returns>
        [Obsolete]
        public static Dictionary<string, string> GetTVSUInformation()
        {
            DateTime dt;
            Dictionary<string, string> tvsu = new Dictionary<string, string>();

            try
            {
                /**** Obtener path desde Registro de Windows ****/
                string tvsuapp = PathTVSU();

                /*** Obtener nombre DIN desde Registro de Windows ***/
                string pathUpdate = "Software\\" + "Evritra\\System Update\\";
                string pathUpdateOnX64 = "SOFTWARE\\" + "Wow6432Node\\" + "Evritra\\System Update";

                // Tries the plain key first and falls back to the Wow6432Node key. Whichever key
                // is found is disposed by the using.
                using (RegistryKey registry = RegistryClass.GetRegistry(pathUpdate) ??
                            RegistryClass.GetRegistry(pathUpdateOnX64))
                {
                    // A missing App Paths entry or a missing settings key each count as not
                    // installed, and the method returns early with empty date and app values.
                    if (string.IsNullOrEmpty(tvsuapp) || registry == null)
                    {
                        tvsu.Add("tvsuInstalled", "false");
                        tvsu.Add("tvsuDtLastUpdate", string.Empty); 
                        tvsu.Add("tvsuApp", "");
                        return tvsu;
                    }
                    else
                    {
                        tvsu.Add("tvsuInstalled", "true");
                        // Convert.ToDateTime parses the stored date with the current culture. A
                        // value it cannot parse throws into the catch below.
                        if (!string.IsNullOrEmpty(Util.GetValue(registry.GetValue("LastCheckForUpdatesDateTime"))))
                        {
                            dt = System.Convert.ToDateTime(Util.GetValue(registry.GetValue("LastCheckForUpdatesDateTime")));
                            tvsu.Add("tvsuDtLastUpdate", Util.GetFormattedDate(dt));
                        }
                        else
                        {
                            tvsu.Add("tvsuDtLastUpdate", "");
                        }
                    }
                }

                // Reached only in the installed case, since the other branch returns inside the
                // using.
                tvsu.Add("tvsuApp", tvsuapp);
                return tvsu;
            }
            catch (Exception ex)
            {
                // On any exception the dictionary keeps whatever keys were added so far, plus an
                // ERRO entry with the message and stack trace.
                tvsu.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                return tvsu;
            }
        }

        private void SetReturnCode(SoftwareUpdatesInfo info)
        {
            // This uses base.IsValid() rather than the override, so the two alert settings checked
            // in IsValid do not set DISABLED_BY_ADMINISTRATOR.
            if (!base.IsValid())
            {
                info.ReturnCode |= SoftwareUpdatesInfo.SoftwareUpdatesCodeEnum.DISABLED_BY_ADMINISTRATOR;
            }

            // Masking with Int32.MaxValue clears the top bit and keeps every other flag, so the
            // code stays non-negative.
            info.ReturnCode &= (SoftwareUpdatesInfo.SoftwareUpdatesCodeEnum) Int32.MaxValue;
        }

        /// <summary>
        /// Get all information about Windows Update SoftWare
        /// </summary>
        /// <returns>Software updates information.</returns>
        [CanExecute]
        public override SoftwareUpdatesInfo GetInformation()
        {
            SoftwareUpdatesInfo result = null;

            try
            {
                // Order matters: the TVSU step takes the Windows Update result and returns the
                // combined info that GetAlert reads.
                result = dataAccess.GetWindowsUpdateInformation();
                result = dataAccess.GetTVSUInformation(result);
                result.Alerts = GetAlert(result);
                if (result.Alerts != null)
                {
                    List<Alert> alerts = StaticFields.AlertsXML;
                    if (alerts != null)
                    {
                        foreach (var alert in result.Alerts)
                        {
                            // Alerts whose Id is not in the stored alert list are flagged new. A
                            // null stored list leaves every flag as it was.
                            if (!alerts.Any(a => StringUtil.Equals(a.Id, alert.Id)))
                            {
                                alert.IsNewAlert = true;
                            }
                        }
                    }
                }
                
                SetReturnCode(result);
            }
            catch (Exception e)
            {
                // Any failure, including a date GetAlert cannot parse, goes to the error handler.
                // The method then returns whatever result held, possibly null, with its return
                // code not set.
                ErrorHandler.getInstance().Handle(e);
            }

            return result;
        }


        /// <summary>
        /// Check rules of alerts
        /// </summary>
        /// <returns>If the module was customized by user</returns>
        public override bool IsValid()
        {
            // Loads the current settings on every call. The module is valid only if the base check
            // passes and at least one of the two alert options is on.
            SettingsInfo settings = new SettingsMonitorBusiness(new Data.DataFactory()).GetInformation(true);
            return base.IsValid() && (settings.AlertSoftwareUpdatePerformance_TVSU || settings.AlertSoftwareUpdatePerformance_WU);
        }

        /// <summary>
        /// Private method to generate alert about Software Updates
        /// </summary>
        /// <param name="result">Information about Windows Update service.</param>
        private List<Alert> GetAlert(SoftwareUpdatesInfo result)
        {       
            List<Alert> ret = new List<Alert>();
            Alert updateTVSU = null;
            Alert updateWU = null;
            CultureInfo provider = new CultureInfo(DEFAULT_CULTURE_INFO);
            
           
            if (result != null)
            {
                // Both Windows Update outcomes share this one Alert object, so at most one such
                // alert ends up in the list.
                updateWU = new Alert();
                updateWU.Id = "SoftwareUpdatePerformance_WU";
                updateWU.Title = "SoftwareUpdateAlertTitle_WU";
                updateWU.Category = "SoftwareUpdatePerformance";
                updateWU.Module = "latestUpdatesScreen";
                updateWU.Menu = "system";
                updateWU.ImgToken = "softwareUpdateAlert";
                updateWU.Img = null;
                updateWU.TargetPipe = null;
                updateWU.Ignored = false;
                updateWU.Visible = true;

                // validating software updates on windows alerts
                if (string.IsNullOrEmpty(result.winDtLastUpdate))
                {
                    updateWU.Description = ALERT_WU_NEVER_UPDATED;
                    updateWU.Type = "Critical";
                    ret.Add(updateWU);
                }
                else
                {
                    // The stored text must match MM/dd/yyyy HH:mm:ss exactly, or a FormatException
                    // leaves this method. The value is read as UTC and converted to local time
                    // before the difference is taken.
                    DateTime date = DateTime.ParseExact(result.winDtLastUpdate, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                    TimeSpan t = DateTime.Now - date;

                    // For example, 45 days gives the 30-day NonCritical alert, 75 days gives the
                    // 60-day Critical one, and 20 days gives no date alert.
                    if ((t.TotalDays >= 30) && (t.TotalDays <= 60))
                    {
                        updateWU.Description = ALERT_WU_30;
                        updateWU.Type = "NonCritical";
                        ret.Add(updateWU);
                    }
                    else if (t.TotalDays > 60)
                    {
                        updateWU.Description = ALERT_WU_60;
                        updateWU.Type = "Critical";
                        ret.Add(updateWU);
                    }
                }

                // The automatic-update alert is added only when no date alert was added and the
                // status is not "4". TVSU alerts are added later, so ret holds only the Windows
                // Update alert at this point.
                if (ret.Count == 0 && result.winIDStatus != "4")
                {
                    updateWU.Description = ALERT_WU_AUTOMATIC_UPDATE_DISABLED;
                    updateWU.Type = "NonCritical";
                    ret.Add(updateWU);
                }

                // TVSU alerts are built only when IsIdea() returns false.
                if (!IsIdea())
                {
                    updateTVSU = new Alert();

                    updateTVSU.Id = "SoftwareUpdatePerformance_TVSU";
                    updateTVSU.Title = "SoftwareUpdateAlertTitle_TVSU";
                    updateTVSU.Category = "SoftwareUpdatePerformance";
                    updateTVSU.Module = "latestUpdatesScreen";
                    updateTVSU.Menu = "system";
                    updateTVSU.ImgToken = "softwareUpdateAlert";
                    updateTVSU.Img = null;
                    updateTVSU.TargetPipe = null;
                    updateTVSU.Ignored = false;
                    updateTVSU.Visible = true;

                    // validating software updates on ThinkVantage System Update alert
                    if (StringUtil.Equals(result.tvsuInstalled, "false"))
                    {
                        updateTVSU.Description = ALERT_TVSU_NOT_INSTALLED;
                        updateTVSU.Type = "NonCritical";
                        ret.Add(updateTVSU);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(result.tvsuDtLastUpdate))
                        {
                            updateTVSU.Description = ALERT_TVSU_NEVER_UPDATED;
                            updateTVSU.Type = "Critical";
                            ret.Add(updateTVSU);
                        }
                        else
                        {
                            // The same exact format rule applies here, and a mismatch throws out
                            // of GetAlert.
                            DateTime date = DateTime.ParseExact(result.tvsuDtLastUpdate, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                            TimeSpan t = DateTime.Now - date;

                            // The bands match the Windows Update ones: 30 to 60 days inclusive
                            // gives NonCritical, and more than 60 gives Critical.
                            if ((t.TotalDays >= 30) && (t.TotalDays <= 60))
                            {
                                updateTVSU.Description = ALERT_TVSU_30;
                                updateTVSU.Type = "NonCritical";
                                ret.Add(updateTVSU);
                            }
                            else if (t.TotalDays > 60)
                            {
                                updateTVSU.Description = ALERT_TVSU_60;
                                updateTVSU.Type = "Critical";
                                ret.Add(updateTVSU);
                            }
                        }
                    }
                }
            }

            // An empty list becomes null, which GetInformation and GetMainAlert both treat as no
            // alerts.
            if (ret.Count > 0)
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Get the path where ThinkVantage System Update is installed
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static string PathTVSU() 
        {
            string path = "";
            /*****  Obtener path desde Registro systema Windows   ****/
            using (RegistryKey TVSUApp = RegistryClass.GetRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\tvsu.exe\\"))
            {
                if (TVSUApp != null)
                {
                    // A key with no "Path" value gives an empty path.
                    path = Util.GetValue(TVSUApp.GetValue("Path"));
                }
                else
                {
                    // The Wow6432Node key is tried only when the plain App Paths key is absent. A
                    // plain key without a Path value therefore still gives an empty result.
                    using (var TVSUWow6432 = RegistryClass.GetRegistry("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\App Paths\\tvsu.exe\\"))
                    {
                        if (TVSUWow6432 != null)
                        {
                            path = Util.GetValue(TVSUWow6432.GetValue("Path"));
                        } 
                    }
                } 
            }

            // A null from Util.GetValue becomes an empty string. GetTVSUInformation tests for
            // empty to decide that the program is not installed.
            if (path != null)
            {
                return path;
            }
            
            return "";
        }
    }
}
