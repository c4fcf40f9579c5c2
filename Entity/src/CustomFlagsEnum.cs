/*
 * A 64-bit set of on/off switches, most of them for showing screens and alerts, grouped by name
 * prefix into System, Security, Checkup, Support and Settings. Each member owns exactly one bit,
 * so one Int64 can hold any combination. Switches are joined with bitwise OR and tested with AND
 * against a stored mask, and the numbers are what get stored, so a member's bit position must not
 * change.
 */
using System;

namespace Entity
{
    /// <summary>
    /// 64-bit visibility mask. Each shift is cast to Int64 first, because int-typed 1 &lt;&lt; 32
    /// would wrap to 1 and collide with bit 0. Bits 0-61 are used.
    /// </summary>
    public enum CustomFlagsEnum : Int64
    {        
        /// <summary>
        /// Example: a mask holding only System_ShowBackup and System_ShowBattery is 1 | 4 = 5. Then
        /// (mask &amp; (long)System_ShowBattery) != 0 is true, and the same test for
        /// System_ShowBackupAlert_SA (2) is false.
        /// </summary>
        System_ShowBackup = (Int64)1 << 0,
        System_ShowBackupAlert_SA = (Int64)1 << 1,
        System_ShowBattery = (Int64)1 << 2,
        System_ShowBatteryAlert_SA = (Int64)1 << 3,
        System_ShowFilePrinter= (Int64)1 << 4,        
        System_ShowMemory = (Int64)1 << 5,
        System_ShowMemoryAlert_SA = (Int64)1 << 6,
        System_ShowRecoveryMedia = (Int64)1 << 7,
        System_ShowRecoveryMediaAlert_SA = (Int64)1 << 8,
        System_ShowSoftwareUpdates = (Int64)1 << 9,
        System_ShowSoftwareUpdateAlert_SA = (Int64)1 << 10,
        System_ShowStorageDevices = (Int64)1 << 11,
        System_ShowStorageDeviceAlert_SA = (Int64)1 << 12,
        System_ShowSystem = (Int64)1 << 13,
        System_ShowSystemInformation = (Int64)1 << 14,
        Security_ShowFingerprint = (Int64)1 << 15, 
        Security_ShowFirewall = (Int64)1 << 16,
        Security_ShowFirewallAlert_SA = (Int64)1 << 17,
        Security_ShowInternetConnection = (Int64)1 << 18, 
        Security_ShowPassword = (Int64)1 << 19, 
        Security_ShowSecurity = (Int64)1 << 20, 
        Security_ShowVirusProtection = (Int64)1 << 21,
        Security_ShowVirusProtectionAlert_SA = (Int64)1 << 22,
        Checkup_ShowCheckup = (Int64)1 << 23,
        Checkup_ShowDeviceManager = (Int64)1 << 24, 
        Checkup_ShowDeviceManagerAlert_SA = (Int64)1 << 25,
        Checkup_ShowHardwareScan = (Int64)1 << 26,
        Checkup_ShowHardwareScanAlert_SA = (Int64)1 << 27,
        Checkup_ShowPredictiveMonitoring = (Int64)1 << 28,
        Checkup_ShowPredictiveMonitoringAlert_SA = (Int64)1 << 29,
        Checkup_ShowSnapshot = (Int64)1 << 30,
        /// <summary>
        /// As an Int64, bit 31 is 2147483648. An int shift here would give int.MinValue, and
        /// widening that to Int64 would set every bit from 31 to 63.
        /// </summary>
        Checkup_ShowSystemMonitor = (Int64)1 <<31,
        /// <summary>
        /// This is the first member above the 32-bit range: 1 &lt;&lt; 32 is 4294967296, which fits
        /// in neither int nor uint.
        /// </summary>
        Checkup_ShowSystemMonitorAlert_SA = (Int64)1 << 32,
        Support_ShowAccessOnline = (Int64)1 << 33,
        Support_ShowConfigurationHistory = (Int64)1 << 34,                
        Support_ShowProductRegistration = (Int64)1 << 35, 
        Support_ShowProductRegistrationAlert_SA = (Int64)1 << 36,
        Support_ShowSupport = (Int64)1 << 37, 
        Support_ShowWarranty = (Int64)1 << 38,
        Support_ShowWarrantyAlert_SA = (Int64)1 << 39,
        Support_ShowPremiumSupport = (Int64)1 << 40,
        Support_ShowSubmitServiceRequest = (Int64)1 << 41,
        Support_ShowCheckRepairStatus = (Int64)1 << 42,
        Settings_CollectAnonymousStatistics = (Int64)1 << 43,
        Settings_CheckupUpdates = (Int64)1 << 44,
        Settings_ShowLSCNotify = (Int64)1 << 45,
        Settings_ShowSettings = (Int64)1 << 46,
        Settings_ShowWelcomeScreen = (Int64)1 << 47,
        Settings_EnablePredictiveMonitoring = (Int64)1 << 48,
        /// <summary>
        /// From bit 49 on, prefixes are mixed rather than grouped. A new switch must take an unused
        /// bit, because moving or reusing a position changes the meaning of masks already stored.
        /// </summary>
        Checkup_ShowHardwareScanPerformanceAlert_SA = (Int64)1 << 49,
        Checkup_ShowHardwareScanPerformance = (Int64)1 << 50,
        System_ShowBottomStatusPrimaryHardDiskStatus = (Int64)1 << 51,
        System_ShowBottomStatusEnergyManagerShortcut = (Int64)1 << 52,
        Security_ShowDefenderManagedAlert_SA = (Int64)1 << 53,
        Security_ShowBottomStatusEvritraShield = (Int64)1 << 54,
        Security_ShowBottomStatusEvritraCatcher = (Int64)1 << 55,
        Checkup_ShowBottomStatusDiagnosticTools = (Int64)1 << 56,
        Support_ShowConnectEvritraLearn = (Int64)1 << 57,
        Support_ShowConnectEvritraMyProducts = (Int64)1 << 58,
        Support_ShowConnectEvritraSocialMedia = (Int64)1 << 59,
        Support_ShowConnectEvritraServices = (Int64)1 << 60,
        /// <summary>
        /// Bit 61 is the highest in use. Bit 63 is the Int64 sign bit, so a member at 1 &lt;&lt; 63
        /// would be negative.
        /// </summary>
        Support_ShowConnectEvritraStory = (Int64)1 << 61,
    }
}
