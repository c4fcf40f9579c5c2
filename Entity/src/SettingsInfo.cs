/*
 * Flat holder of application settings: warranty data, log file names, tool executable names,
 * update and hardware check schedules, product registration, per-module alert switches, and
 * predictive and battery values. InitialValuesInfo carries one instance in its Settings property.
 * Many values that read as flags, numbers or dates are stored as strings, so code that reads them
 * must parse or compare text.
 */
using System;

namespace Entity
{
    public class SettingsInfo
    {
        public bool lscNotifyVisible { get; set; }

        public String WarrantyWED { get; set; }

        public String WarrantyWEDLastServerAcessDate { get; set; }

        public String WarrantySDFDesc { get; set; }

        public String LogFileName { get; set; }

        public String ErrorLogFileName { get; set; }

        public String HardwareCheckLastScan { get; set; }

        public String LaunchHardwareCheck { get; set; }

        public String AntivirusIdeaExe { get; set; }

        public String EvritraUpdateExe { get; set; }

        public Boolean UpdatePreferences { get; set; }

        /// <summary>
        /// The enabled state is text, not a Boolean, so readers compare strings rather than test a
        /// flag.
        /// </summary>
        public String UpdateScheduleEnabled { get; set; }

        public String UpdateSchedule { get; set; }

        public String UpdateScheduleFrequency { get; set; }

        public String UpdateScheduleNextRun { get; set; }

        /// <summary>
        /// Frequency, time, day and weekday indexes are strings and must be parsed before use as
        /// numbers.
        /// </summary>
        public String UpdateScheduleFrequencyIndex { get; set; }

        public String UpdateScheduleTimeIndex { get; set; }

        public String UpdateScheduleDayIndex { get; set; }

        public String UpdateScheduleDayOfWeekIndex { get; set; }

        /// <summary>
        /// The hardware check schedule mirrors the update schedule fields, with the same
        /// string-typed enabled state and indexes.
        /// </summary>
        public String HardwareCheckScheduleEnabled { get; set; }

        public String HardwareCheckSchedule { get; set; }

        public String HardwareCheckScheduleFrequency { get; set; }

        public String HardwareCheckScheduleNextRun { get; set; }

        public String HardwareCheckScheduleFrequencyIndex { get; set; }

        public String HardwareCheckScheduleTimeIndex { get; set; }

        public String HardwareCheckScheduleDayIndex { get; set; }

        public String HardwareCheckScheduleDayOfWeekIndex { get; set; }

        public String ProductRegistrationDate { get; set; }

        public Boolean ProductRegistrationAlreadyRegistered { get; set; }

        public Boolean RecoveryMediaOther { get; set; }

        public Boolean BackupOther { get; set; }

        /// <summary>
        /// Per-module alert switches follow, one Boolean each; software update has two switches,
        /// told apart by their suffixes.
        /// </summary>
        public Boolean AlertMemoryPerformance { get; set; }

        public Boolean AlertHDFreeSpace { get; set; }

        public Boolean AlertBatteryPerformance { get; set; }

        public Boolean AlertDiagnosticPerformance { get; set; }

        public Boolean AlertSoftwareUpdatePerformance_WU { get; set; }

        public Boolean AlertSoftwareUpdatePerformance_TVSU { get; set; }

        public Boolean AlertBackupPerformance { get; set; }

        public Boolean AlertDeviceManager { get; set; }

        public Boolean AlertWarrantyPerformance { get; set; }

        public Boolean AlertVirusProtectionPerformance { get; set; }

        public Boolean AlertFirewallPerformance { get; set; }

        public Boolean AlertRecoveryMediaPerformance { get; set; }

        public Boolean AlertProductRegistrationPerformance { get; set; }

        public Boolean AlertPredictivePerformance { get; set; }

        public Boolean AlertSystemMonitorPerformance { get; set; }

        public Boolean PredictiveMonitoring { get; set; }

        /// <summary>
        /// Shares its name with PredictiveInfo.ShowPredictiveScreen, but nothing in this class
        /// links the two values.
        /// </summary>
        public bool ShowPredictiveScreen { get; set; }

        /// <summary>
        /// Dates here are strings, so their format is whatever the writer used.
        /// </summary>
        public string PredictiveRequestDate { get; set; }

        public string BatteryWarrantyDate { get; set; }

        public string BatteryBarCode { get; set; }

        public String DefaultStatusPath { get; set; }
    }
}
