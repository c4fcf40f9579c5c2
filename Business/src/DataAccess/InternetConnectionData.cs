/*
 * Builds the list of InternetConnection records that describe this machine's network adapters. It
 * combines WMI queries, the WinINet connected-state call, native Wi-Fi interface data and a
 * registry lookup. GetInternetConnections walks each adapter from QueryNetworkAdapters and matches
 * it by MAC address to an IP-enabled entry from QueryNetworkAdapterConfiguration. It also matches
 * the adapter by GUID to a wireless interface and reads driver details from QuerySignedDrivers by
 * PnP device ID. Wireless interfaces that no record names by description are then added as
 * placeholder records. Errors on one adapter go to ErrorHandler and that adapter is left out, so
 * the list can be shorter than the adapter count.
 */
using Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Business.DataAccess.Interfaces;
using System.Runtime.InteropServices;

namespace Business.DataAccess
{
    /// <summary>
    /// Implements IInternetConnectionData. Every query method returns a live
    /// ManagementObjectCollection that the caller must dispose.
    /// </summary>
    class InternetConnectionData : Data, IInternetConnectionData
    {
        /// <summary>
        /// Declares the WinINet call behind IsConnectedToInternet. Its flags come back through
        /// Description, and ReservedValue is passed as 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Registry subkey whose "Path" value GetAccessConnectionPath reads.
        /// </summary>
        private string KeyWindowsRegistry = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Access Connections.exe";

        /// <summary>
        /// Names for the numeric NetConnectionStatus codes of Win32_NetworkAdapter, used when a
        /// status is turned into text. A code outside 0–12 prints as its number, because
        /// Enum.ToString of an undefined value gives the digits.
        /// </summary>
        private enum NetConnectionStatus
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2,
            Disconnecting = 3,
            HardwareNotPresent = 4,
            HardwareDisabled = 5, //This indicates the network connection is Disabled
            HardwareMalfunction = 6,
            MediaDisconnected = 7,
            Authenticating = 8,
            AuthenticationSucceeded = 9,
            AuthenticationFailed = 10,
            InvalidAddress = 11,
            CredentialsRequired = 12
        }

        public List<InternetConnection> GetInternetConnections()
        {
            // If the WlanClient constructor throws, the error is swallowed and wlanClient stays
            // null. Every adapter then stays "WIRED" and the placeholder pass at the end is
            // skipped.
            WlanClient wlanClient = null;

            try
            {
                wlanClient = new WlanClient();
            }
            catch
            {
            }

            List<InternetConnection> internetConnections = new List<InternetConnection>();

            bool isConnectedToInternet = false;
            // The adapter collection stays open for the whole loop and is disposed only after it.
            ManagementObjectCollection queryAdapters = QueryNetworkAdapters();

            foreach (ManagementObject queryObj in queryAdapters)
            {
                try
                {
                    InternetConnection internetConnection = new InternetConnection();
                    internetConnection.ShowPanel = true;
                    internetConnection.DeviceName = Util.GetValue(queryObj["Name"]);
                    internetConnection.AdapterType = Util.GetValue(queryObj["AdapterType"]);
                    internetConnection.MacAddress = Util.GetValue(queryObj["MACAddress"]);
                    internetConnection.ConnectionID = Util.GetValue(queryObj["NetConnectionID"]);
                    // Convert.ToInt32 maps a null property to 0, so a missing status reads as
                    // "Disconnected".
                    internetConnection.Status = ((NetConnectionStatus)Convert.ToInt32(queryObj["NetConnectionStatus"])).ToString();
                    internetConnection.Speed = Util.GetValue(queryObj["Speed"]);
                    internetConnection.DeviceId = Util.GetValue(queryObj["DeviceID"]);

                    // The WinINet state is machine-wide and takes no adapter, so each record gets
                    // the same answer as of its own iteration.
                    isConnectedToInternet = this.IsConnectedToInternet();
                    if (isConnectedToInternet)
                    {
                        internetConnection.ShowPanel = true;
                    }
                    internetConnection.IsConnectedToInternet = isConnectedToInternet.ToString();

                    if (isConnectedToInternet)
                        internetConnection.TypeAccess = "Internet";
                    else
                        internetConnection.TypeAccess = "Local";

                    // The full configuration set is queried again for every adapter and disposed
                    // right after the inner loop.
                    ManagementObjectCollection queryObjCollections = QueryNetworkAdapterConfiguration();
                    foreach (ManagementObject mo in queryObjCollections)
                    {
                        try
                        {
                            // If the cast or a comparison throws for one configuration entry, the
                            // error is reported and the next entry is tried.
                            bool ipEnable = (bool)mo["ipEnabled"];

                            // A configuration entry belongs to the adapter only when IP is enabled
                            // and its MACAddress equals the adapter's. The first such entry wins
                            // because of the break.
                            if (ipEnable
                                && mo["MACAddress"] != null
                                && StringUtil.Equals(mo["MACAddress"].ToString(), internetConnection.MacAddress))
                            {
                                string[] address = (string[])mo["IPAddress"];
                                string[] subnets = (string[])mo["IPSubnet"];
                                string[] gateways = (string[])mo["DefaultIPGateway"];

                                if (address != null)
                                    internetConnection.IP = address[0];

                                if (subnets != null)
                                    internetConnection.Mask = subnets[0];

                                if (gateways != null)
                                    internetConnection.DefaultGateway = gateways[0];

                                internetConnection.DNSDomain = Util.GetValue(mo["DNSDomain"]);
                                internetConnection.DHCPServer = Util.GetValue(mo["DHCPServer"]);
                                internetConnection.DHCPEnabled = Util.GetValue(mo["DHCPEnabled"]);

                                break;
                            }
                        }
                        catch (Exception exception)
                        {
                            ErrorHandler.getInstance().Handle(exception);
                        }
                    }
                    queryObjCollections.Dispose();

                    // Braces are stripped so the WMI GUID can be compared with
                    // WlanInterface.InterfaceGuid.ToString(), which prints without braces.
                    string guidDevice = Util.GetValue(queryObj["GUID"]).Replace("{", "").Replace("}", "");
                    string pnpDeviceId = Util.GetValue(queryObj["PNPDeviceID"]);

                    // These wired defaults are overwritten only when a wireless interface with the
                    // same GUID is found.
                    internetConnection.NetworkType = "WIRED";
                    internetConnection.WirelessSecurity = string.Empty;
                    internetConnection.WirelessName = string.Empty;
                    if (wlanClient != null && 0 < wlanClient.Interfaces.Length)
                    {
                        WlanClient.WlanInterface wlanInterface = wlanClient.Interfaces.FirstOrDefault(i => StringUtil.Equals(i.InterfaceGuid.ToString(), guidDevice));
                        if (wlanInterface != null)
                        {
                            internetConnection.NetworkType = "WIRELESS";
                            // Security and profile name are read only when the configuration match
                            // above set an IP for the adapter.
                            if (!string.IsNullOrEmpty(internetConnection.IP))
                            {
                                if (wlanInterface.CurrentConnection.wlanSecurityAttributes.securityEnabled)
                                {
                                    internetConnection.WirelessSecurity = bool.TrueString;
                                }
                                else
                                {
                                    internetConnection.WirelessSecurity = bool.FalseString;
                                }
                                internetConnection.WirelessName = wlanInterface.CurrentConnection.profileName;
                            }

                            // Only the first PHY's radio state is used. With no PHY entries, both
                            // radio flags keep their defaults.
                            if (0 < wlanInterface.RadioState.PhyRadioState.Length)
                            {
                                var phyRadioState = wlanInterface.RadioState.PhyRadioState[0];
                                internetConnection.HardwareRadioState = phyRadioState.dot11HardwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                                internetConnection.SoftwareRadioState = phyRadioState.dot11SoftwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                            }
                        }
                    }

                    // Only the first signed-driver row is used. Any failure, including one while
                    // building the query, leaves both driver fields empty.
                    try
                    {
                        ManagementObjectCollection driverQueryObjs = QuerySignedDrivers(pnpDeviceId);
                        foreach (ManagementObject driverQueryObj in driverQueryObjs)
                        {
                            internetConnection.DriverProvider = Util.GetValue(driverQueryObj["DriverProviderName"]);
                            internetConnection.DriverVersion = Util.GetValue(driverQueryObj["DriverVersion"]);
                            break;
                        }
                        driverQueryObjs.Dispose();
                    }
                    catch
                    {
                        internetConnection.DriverProvider = string.Empty;
                        internetConnection.DriverVersion = string.Empty;
                    }

                    // The registry is read again for every adapter, and each record gets the same
                    // path.
                    internetConnection.AccessConnectionPath = GetAccessConnectionPath();

                    internetConnections.Add(internetConnection);
                }
                catch (Exception exception)
                {
                    ErrorHandler.getInstance().Handle(exception);
                }
            }
            queryAdapters.Dispose();

            if (wlanClient != null)
            {
                // Collects wireless interfaces that no "WIRELESS" record names by DeviceName.
                // Examples are adapters dropped by the WQL filter or left out after an exception.
                var wirelessWithoutInformation =
                    wlanClient.Interfaces.Where(
                        i =>
                        !internetConnections.Any(
                            r =>
                            StringUtil.Equals(r.NetworkType, "WIRELESS") &&
                            StringUtil.Equals(r.DeviceName, i.InterfaceDescription))).ToList();

                foreach (var wlanInterface in wirelessWithoutInformation)
                {
                    var hardwareRadioState = false;
                    var softwareRadioState = false;
                    if (0 < wlanInterface.RadioState.PhyRadioState.Length)
                    {
                        var radioState = wlanInterface.RadioState;
                        hardwareRadioState = radioState.PhyRadioState[0].dot11HardwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                        softwareRadioState = wlanInterface.RadioState.PhyRadioState[0].dot11SoftwareRadioState == WlanClient.WlanInterface.Dot11RadioState.On;
                    }
                    // The placeholder carries only the description and radio states. ShowPanel is
                    // false, and it is marked as not connected.
                    var infoWirelessDevice = new InternetConnection
                                                 {
                                                     NetworkType = "WIRELESS",
                                                     ShowPanel = false,
                                                     IsConnectedToInternet = bool.FalseString,
                                                     DeviceName = wlanInterface.InterfaceDescription,
                                                     HardwareRadioState = hardwareRadioState,
                                                     SoftwareRadioState = softwareRadioState
                                                 };
                    internetConnections.Add(infoWirelessDevice);
                }
            }

            return internetConnections;
        }

        /// <summary>
        /// Builds the full path to "Access Connections.exe" from the directory stored in the
        /// registry value.
        /// </summary>
        public string GetAccessConnectionPath()
        {
            string pathOfAccessConnection = "";
            // When the registry key or its "Path" value is missing the path stays an empty string.
            using (var regKey = WindowsRegistry.RegistryClass.GetRegistry(KeyWindowsRegistry))
            {
                if (regKey != null && regKey.GetValue("Path") != null)
                {
                    var pathWithExeName = regKey.GetValue("Path").ToString();
                    // The "Path" value is treated as a folder. For example, "C:\Tools" becomes
                    // "C:\Tools\Access Connections.exe".
                    pathOfAccessConnection = System.IO.Path.Combine(pathWithExeName, "Access Connections.exe");
                }
            }

            return pathOfAccessConnection;
        }

        public bool IsConnectedToInternet()
        {
            int Desc;
            // The description flags are discarded, and only the boolean result is returned.
            return InternetGetConnectedState(out Desc, 0);
        }

        public ManagementObjectCollection QueryNetworkAdapters()
        {
            // WQL keeps only adapters that have a connection name (NetConnectionID) and whose
            // Description does not contain "VPN".
            string queryStringAdapters = "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL AND NOT Description LIKE '%VPN%'";
            ManagementObjectSearcher searcherAdapters = new ManagementObjectSearcher(queryStringAdapters);
            ManagementObjectCollection queryAdapters = searcherAdapters.Get();
            // Disposing the searcher does not end the returned collection, which the caller
            // disposes.
            searcherAdapters.Dispose();
            return queryAdapters;
        }

        public ManagementObjectCollection QueryNetworkAdapterConfiguration()
        {
            // Returns every configuration instance unfiltered. The caller does the MAC matching.
            ManagementClass objectAdapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection queryObjCollections = objectAdapterConfiguration.GetInstances();
            return queryObjCollections;
        }

        public ManagementObjectCollection QuerySignedDrivers(string deviceId)
        {
            // Backslashes and single quotes are escaped for the WQL string literal. For example,
            // PCI\VEN_1 becomes PCI\\VEN_1 inside quotes.
            string queryStringSignedDrivers = "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceId = '" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            ManagementObjectSearcher searcherSignedDrivers = new ManagementObjectSearcher(@"root\CIMV2", queryStringSignedDrivers);
            ManagementObjectCollection driverQueryObjs = searcherSignedDrivers.Get();
            searcherSignedDrivers.Dispose();
            return driverQueryObjs;
        }
    }
}
