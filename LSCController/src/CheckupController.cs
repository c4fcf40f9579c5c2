/*
 * Passes checkup-area requests straight to business objects: snapshot baseline reads and resets,
 * the device-manager listing, system-monitor events and alert switch, and predictive disk
 * monitoring. Each method builds its business object anew, with a fresh DataFactory where the
 * constructor takes one, so nothing carries over between calls.
 */
using Business;
using Data;
using Entity;
using Entity.Snapshot;
using System.Collections.Generic;

namespace LSCController
{
    /// <summary>
    /// Checkup area monitors: snapshot, device manager, system monitor and predictive monitoring.
    /// </summary>
    public class CheckupController
    {
        public SnapshotInfo GetSnapshotInformation()
        {
            return new SnapshotMonitorBusiness(new DataFactory()).GetInformation();
        }

        public SnapshotInfo InitBaselineFile()
        {
            return new SnapshotMonitorBusiness(new DataFactory()).InitBaselineFile();
        }

        public SnapshotInfo GetInfoResetBaseline()
        {
            return new SnapshotMonitorBusiness(new DataFactory()).GetInfoResetBaseline();
        }

        public List<DeviceManagerInfo> GetDeviceManagerInformation()
        {
            return new DeviceManagerBusiness().GetInformation();
        }

        public SystemMonitorInfo GetSystemMonitorInformation()
        {
            return new SystemMonitorBusiness(new DataFactory()).GetInformation();
        }

        public void MarkEventAsRead()
        {
            new SystemMonitorBusiness(new DataFactory()).MarkEventAsRead();
        }

        public void EnableSystemMonitorAlerts(string enabled)
        {
            // The flag arrives as text; bool.Parse accepts "true" or "false" in any letter case
            // and throws on any other text or null, as it does for waitForCLI below.
            new SystemMonitorBusiness(new DataFactory()).EnableSystemMonitorAlerts(bool.Parse(enabled));
        }

        public PredictiveInfo GetPredictiveInformation()
        {
            return new PredictiveMonitorBusiness(new DataFactory()).GetInformation();
        }

        public bool UpdatePredictiveInformation(string waitForCLI)
        {
            return new PredictiveMonitorBusiness(new DataFactory()).UpdatePredictiveInformation(bool.Parse(waitForCLI));
        }
    }
}
