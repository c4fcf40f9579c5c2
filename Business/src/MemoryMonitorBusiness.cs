/*
 * Builds a snapshot of installed physical memory from SMBIOS data and, when the installed total
 * falls below the supported maximum, checks the event log for repeated memory events to raise an
 * alert. GetInfo starts the named data collector, reads the firmware maximum and the per-array
 * slot capacity, and converts SMBIOS devices into module records. From those records it derives
 * the installed total, and per-module and overall return codes record which fields could not be
 * read. AddDataCollector and RemoveDataCollector manage a collector under the same name that
 * GetAlerts queries in the event log. Every instance shares one static lock, exposed through
 * GetMyLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Aspect;
using Entity;
using DataInterface;
using Entity.Attribute;

namespace Business
{
	[LogAspect()]
	[CanExecute()]
	public class MemoryMonitorBusiness : MonitorAlertBusiness<MemoryInfo, IMemoryData>
	{
		/// <summary>
		/// Equals 2^32; on a 32-bit system GetInfo caps both maxMemory and maxSlotMemory at this
		/// value.
		/// </summary>
		private const long MAXIMUM_MEMORY_VALUE_32_BITS = 4294967296;
		/// <summary>
		/// Used as the collector sample interval and, read as seconds, as the spacing tolerance in
		/// GetAlerts.
		/// </summary>
		private const int SAMPLE_INTERVAL_ALERTS = 15;
		private const int MINUTES_WARNING = 180;
		/// <summary>
		/// The counter condition that AddDataCollector registers, paired with
		/// SAMPLE_INTERVAL_ALERTS as its interval.
		/// </summary>
		private const string ALERT_MAX_MEMORY_90 = "\\Memory\\% Committed Bytes In Use>90";
		private const string ALERT_MAX_MEMORY_50 = "\\Memory\\% Committed Bytes In Use>50";
		private const string ALERT_MAX_PROCESS_90 = "\\Processor(_Total)\\% Processor Time>90";
		private const string ALERT_MAX_PROCESS_50 = "\\Processor(_Total)\\% Processor Time>50";
		private const string CURRENT_THRESHOLD = "\\Memory\\% Committed Bytes In Use>90";
		private const string ALERT_5X = "AlertMemory5x";
		private const string ALERT_ID = "MemoryPerfomance";
		private const string ALERT_TITLE = "AlertMemoryTitle";
		private const string ALERT_INTERVAL = "AlertMemoryInterval";
		private const string ALERT_MEMORY_NAME = "LSC Memory";
		
		private DataCollectorBusiness dataCollector;
		/// <summary>
		/// Static, so every instance of this class synchronizes on the same object through
		/// GetMyLock.
		/// </summary>
		private static object memoryLock = new object();
		protected override object GetMyLock()
		{
			return memoryLock;
		}

		public MemoryMonitorBusiness(IDataFactory dataFactory) : base(dataFactory)
		{
			Data = dataFactory.GetMemoryData();
			dataCollector = new DataCollectorBusiness(DataFactory);            
		}

		protected override MemoryInfo GetInfo()
		{
            // Order matters below: the maximum is capped and possibly replaced by the onboard
            // total before unsized modules are filtered out, and alerts are looked up only when
            // the remaining total falls short of that maximum.
            dataCollector.RunDataCollector(ALERT_MEMORY_NAME);

            MemoryInfo info = new MemoryInfo();

            FPSMBiosInfo fpSMBios = new FPSMBiosMonitorBusiness(DataFactory).GetInformation();
            bool is64Bits = new MachineMonitorBusiness(DataFactory).Is64Bits();

            // A null device list gives zero slots here, but enumerating it in ConvertFPSMBios then
            // throws, and the catch below turns that into an empty module list.
            info.numberOfSlots = (fpSMBios.MemoryDevices != null)? fpSMBios.MemoryDevices.Count : 0;
            // A missing firmware maximum becomes 0; unless the onboard total replaces it, that
            // keeps the alert check below from running.
            info.maxMemory = (fpSMBios.MaxMemoryCapacity ?? 0) * 1024;
            info.maxSlotMemory = GetMaxSlotMemory();

            if (!is64Bits)
            {
                // Example: on 32-bit, 8589934592 is lowered to 4294967296, while 2147483648 stays
                // as it is.
                info.maxMemory = MAXIMUM_MEMORY_VALUE_32_BITS > info.maxMemory ? info.maxMemory : MAXIMUM_MEMORY_VALUE_32_BITS;
                info.maxSlotMemory = MAXIMUM_MEMORY_VALUE_32_BITS > info.maxSlotMemory ? info.maxSlotMemory : MAXIMUM_MEMORY_VALUE_32_BITS;
            }
            try
            {
                // ConvertFPSMBios is a lazy iterator, so calling ToList inside the try is what
                // makes errors raised during enumeration land in this catch.
                info.lstPhysicalMemories = ConvertFPSMBios(fpSMBios, info.maxSlotMemory).ToList();
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
                info.lstPhysicalMemories = new List<PhysicalMemoryInfo>();
            }

			// With no usable modules the firmware maximum stays. Otherwise, only when every module
			// is onboard with a size does the supported maximum become the soldered total.
			bool allOnboard = info.lstPhysicalMemories.Count > 0 && info.lstPhysicalMemories.All(x => x.Onboard && x.Capacity > 0);
			if (allOnboard)
			{
				info.maxMemory = info.lstPhysicalMemories.Sum(x => x.Capacity);
			}

            if (info.lstPhysicalMemories.Count > 0)
            {
                // Filtering runs after the onboard check, so a module without a size still blocks
                // allOnboard but is left out of the total and the return code.
                info.lstPhysicalMemories = info.lstPhysicalMemories.Where(m => m.Capacity > 0).ToList();
            }

            info.totalMachineMemory = info.lstPhysicalMemories.Sum(d => d.Capacity);

            // Example: maxMemory 16777216 with two modules of 4194304 gives a total of 8388608, so
            // the event-log alert is evaluated; when every module is onboard the two values are
            // equal and no alert is built.
            if (info.totalMachineMemory < info.maxMemory)
            {
                info.Alert = GetAlerts();
            }

			GetMemoryInfoReturnCode(info);
            return info;
		}

        /// <summary>
        /// Sums each array's MaxCapacity times 1024; if conversion or enumeration fails, the error
        /// is reported and the partial sum is returned. The arrays are fetched before the try, so a
        /// failure in that call is not caught here.
        /// </summary>
        private long GetMaxSlotMemory()
        {
            long maxSlotMemory = 0;
            IEnumerable<PhysicalMemoryArrayInfo> arrayInfo = Data.GetPhysicalMemoryArrays();
            try
            {
                foreach (PhysicalMemoryArrayInfo item in arrayInfo)
                {
                    maxSlotMemory += Convert.ToInt64(item.MaxCapacity) * 1024;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.getInstance().Handle(e);
            }
            
            return maxSlotMemory;
        }

        /// <summary>
        /// Returns the result's alert only if no existing alert with the same Id has RemindMeType
        /// above -1, and marks it new when no existing alert shares its Id at all; a null result,
        /// alert or list yields null.
        /// </summary>
        public override Alert GetMainAlert(List<Alert> alerts, MemoryInfo result)
		{
			Alert alert = null;
			if (result != null && result.Alert != null && alerts != null)
			{
				if (!alerts.Any(a => a.Id == result.Alert.Id))
				{
					result.Alert.IsNewAlert = true;
				}

				if (!alerts.Any(a => (a.RemindMeType > -1) && a.Id == result.Alert.Id))
				{
					alert = result.Alert;
				}
			}
			return alert;
		}

		public override CustomFlagsEnum GetFlag()
		{
			return CustomFlagsEnum.System_ShowMemory;
		}



		#region auxiliary methods
		/// <summary>
		/// Lazily yields one record per device, skipping devices whose type matches ROM or FLASH
		/// (case-sensitive). Null Size and Speed become 0, and onboard modules take their own size
		/// as maximum capacity while the others take the summed slot maximum.
		/// </summary>
		private IEnumerable<PhysicalMemoryInfo> ConvertFPSMBios(FPSMBiosInfo fpSMBios, long maxSlotMemory)
		{
			Regex regex = new Regex("ROM|FLASH");
			foreach (FPSMBiosMemoryDevice device in fpSMBios.MemoryDevices)
			{
				if (device.MemoryType != null && regex.IsMatch(device.MemoryType))
				{
					continue;
				}
				// Special Case
				bool onboard = CheckOnboardMemory(device);
				// Fill out memories
				PhysicalMemoryInfo physicalMemoryInfo = new PhysicalMemoryInfo
				{
					Onboard = onboard,
					BankLabel = device.BankLocator,
					Manufacturer = device.MemoryManufacturer,
					MemoryType = device.MemoryType,
					Speed = device.Speed ?? 0,
					Capacity = device.Size ?? 0,
					MaxCapacity = (onboard) ? (device.Size ?? 0) : maxSlotMemory,
					SerialNumber = device.SerialNumber,
					DeviceLocator = device.DeviceLocator
				};
				GetReturnCode(physicalMemoryInfo);
				yield return physicalMemoryInfo;
			}
			yield break;
		}

        /// <summary>
        /// Same conversion as the overload above, except that MaxCapacity is always the module's
        /// own size.
        /// </summary>
        private IEnumerable<PhysicalMemoryInfo> ConvertFPSMBios(FPSMBiosInfo fpSMBios)
        {
            Regex regex = new Regex("ROM|FLASH");

            foreach (FPSMBiosMemoryDevice device in fpSMBios.MemoryDevices)
            {
                if (device.MemoryType != null && regex.IsMatch(device.MemoryType))
                {
                    continue;
                }
                // Special Case
                bool onboard = CheckOnboardMemory(device);
                // Fill out memories
                PhysicalMemoryInfo physicalMemoryInfo = new PhysicalMemoryInfo
                {
                    Onboard = onboard,
                    BankLabel = device.BankLocator,
                    Manufacturer = device.MemoryManufacturer,
                    MemoryType = device.MemoryType,
                    Speed = device.Speed ?? 0,
                    Capacity = device.Size ?? 0,
                    MaxCapacity = device.Size ?? 0,
                    SerialNumber = device.SerialNumber,
                    DeviceLocator = device.DeviceLocator
                };
                GetReturnCode(physicalMemoryInfo);

                yield return physicalMemoryInfo;
            }
            yield break;
        }

        

        
        /// <summary>
        /// Uses base.IsValid rather than the override, so turning off only the memory-performance
        /// setting does not set DISABLED_BY_ADMINISTRATOR; INVALID is cleared only when at least
        /// one sized module remains.
        /// </summary>
        private void GetMemoryInfoReturnCode(MemoryInfo memoryInfo)
		{
			if (!base.IsValid())
			{
				memoryInfo.ReturnCode |= MemoryInfo.MemoryInfoReturnCode.DISABLED_BY_ADMINISTRATOR;
			}
			if (memoryInfo.lstPhysicalMemories.Count > 0)
			{
				memoryInfo.ReturnCode &= ~MemoryInfo.MemoryInfoReturnCode.INVALID;
			}
		}

		/// <summary>
		/// Each empty string or non-positive number adds its own flag, and INVALID is always
		/// cleared afterwards, so a module with every field missing carries all seven read flags
		/// but not INVALID.
		/// </summary>
		private void GetReturnCode(PhysicalMemoryInfo info)
		{
			if (info.BankLabel == null || info.BankLabel.Length == 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_BANKLABEL;
			if (info.Capacity <= 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_CAPACITY;
			if (info.DeviceLocator == null || info.DeviceLocator.Length == 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_DEVICELOCATOR;
			if (info.Manufacturer == null || info.Manufacturer.Length == 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_MANUFACTURER;
			if (info.MemoryType == null || info.MemoryType.Length == 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_MEMORYTYPE;
			if (info.SerialNumber == null || info.SerialNumber.Length == 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_SERIALNUMBER;
			if (info.Speed <= 0)
				info.ReturnCode |= PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.UNABLE_TO_READ_SPEED;
			info.ReturnCode &= ~PhysicalMemoryInfo.PhysicalMemoryInfoReturnCode.INVALID;
		}

		/// <summary>
		/// Onboard means a form factor of Chip, Row of chips or Other together with a positive
		/// size; any other form factor, or a missing size, is not onboard.
		/// </summary>
		private bool CheckOnboardMemory(FPSMBiosMemoryDevice device)
		{
			if (StringUtil.Equals(device.FormFactor, "Chip") || StringUtil.Equals(device.FormFactor, "Row of chips") || StringUtil.Equals(device.FormFactor, "Other"))
			{
				return (device.Size ?? 0) > 0;
			}
			return false;
		}

		/// <summary>
		/// Requires both the base check and the AlertMemoryPerformance setting read through
		/// SettingsMonitorBusiness.
		/// </summary>
		public override bool IsValid()
		{
			bool answer = base.IsValid();
			if (!answer)
				return false;
			return new SettingsMonitorBusiness(DataFactory).GetInformation(true).AlertMemoryPerformance;
		}

		/// <summary>
		/// Counts consecutive entries that arrive within 30 seconds of the previous one. Each entry
		/// is compared with the previous time plus 15 seconds and counts when it is at most 15
		/// seconds later. Example: 10:00:00 then 10:00:20 gives 5 and counts, 10:00:50 gives
		/// exactly 15 and counts, and 10:01:30 gives 25 and resets the count. The first entry is
		/// measured against now plus 15 seconds, and negative spans also count.
		/// </summary>
		private Alert GetAlerts()
		{
			Alert alert = null;
			IEnumerable<string> lstAlerts;
			DateTime previousEvent = DateTime.Now;
			bool flagAlert = false;
			int count = 0;

			lstAlerts = new EventLogBusiness(DataFactory).GetEventViewerAlerts(ALERT_MEMORY_NAME);
			
			foreach (string erroDate in lstAlerts)
			{
				previousEvent = previousEvent.AddSeconds(SAMPLE_INTERVAL_ALERTS);
				// Each entry must parse through Convert.ToDateTime; a FormatException is not
				// caught in this class.
				TimeSpan sinceExpected = (Convert.ToDateTime(erroDate)) - previousEvent;

				if (sinceExpected.TotalSeconds <= SAMPLE_INTERVAL_ALERTS)
					count++;
				else
					count = 0;

				// Twelve consecutive qualifying entries set the interval flag and stop the scan.
				if (count >= 12)
				{
					flagAlert = true;
					break;
				}

				previousEvent = Convert.ToDateTime(erroDate);
			}
			// Whether an alert exists depends only on there being at least five entries; the
			// interval flag only appends a second description key. The sequence is enumerated
			// again here by Count().
			if (lstAlerts.Count() >= 5)
			{
				alert = new Alert();
				alert.Id = ALERT_ID;
				alert.Title = ALERT_TITLE;
				alert.Description = "";
				alert.Category = AlertCategoryType.MEMORY;
				alert.Type = AlertType.NON_CRITICAL;
				alert.Module = "memoryScreen";
				alert.Menu = "system";
				alert.Img = null;
				alert.ImgToken = "memoryAlert";
				alert.TargetPipe = null;
				alert.Ignored = false;
				alert.Visible = true;
				alert.Description = ALERT_5X;

				if (flagAlert)
					alert.Description += "," + ALERT_INTERVAL;
			}


			return alert;
		}

		public void AddDataCollector(bool start)
		{
			if (dataCollector != null)
			{
				// Registers the collector under the shared name with the 90% committed-bytes
				// condition, forwarding start unchanged.
				dataCollector.AddDataCollector(ALERT_MEMORY_NAME, ALERT_MAX_MEMORY_90, SAMPLE_INTERVAL_ALERTS, start);
			}
		}

		public void RemoveDataCollector()
		{
			if (dataCollector != null)
			{
				dataCollector.RemoveDataCollector(ALERT_MEMORY_NAME);
			}
		}
		#endregion
	}
}
