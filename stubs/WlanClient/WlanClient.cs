// Stands in for the managed Native Wifi (wlanapi.dll) client WlanClient: answers from this machine's wireless interfaces under /sys/class/net.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// One interface per network interface of this machine that has a "wireless" folder in
/// /sys/class/net; none on a machine without wireless, whose adapters the caller then reports as
/// wired. The interface GUID is derived from its name; there is no connection profile.
/// </summary>
public class WlanClient
{
    private const string NetFolder = "/sys/class/net";

    public WlanClient()
    {
        Interfaces = Directory.Exists(NetFolder)
            ? Directory.GetDirectories(NetFolder)
                .Where(d => Directory.Exists(Path.Combine(d, "wireless")))
                .Select(d => new WlanInterface(Path.GetFileName(d)))
                .ToArray()
            : new WlanInterface[0];
    }

    public WlanInterface[] Interfaces { get; private set; }

    public class WlanInterface
    {
        public enum Dot11RadioState
        {
            Unknown = 0,
            On = 1,
            Off = 2
        }

        internal WlanInterface(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                InterfaceGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
            InterfaceDescription = name;
            CurrentConnection = new WlanConnectionAttributes { profileName = "" };
            // Up (operstate "up") counts as both radios on.
            bool up = File.Exists(Path.Combine(NetFolder, name, "operstate"))
                && File.ReadAllText(Path.Combine(NetFolder, name, "operstate")).Trim() == "up";
            Dot11RadioState state = up ? Dot11RadioState.On : Dot11RadioState.Off;
            RadioState = new WlanRadioState
            {
                PhyRadioState = new[] { new WlanPhyRadioState { dot11HardwareRadioState = Dot11RadioState.On, dot11SoftwareRadioState = state } }
            };
        }

        public Guid InterfaceGuid { get; private set; }

        public string InterfaceDescription { get; private set; }

        public WlanConnectionAttributes CurrentConnection { get; private set; }

        public WlanRadioState RadioState { get; private set; }
    }

    public struct WlanSecurityAttributes
    {
        public bool securityEnabled;
    }

    public struct WlanConnectionAttributes
    {
        public string profileName;
        public WlanSecurityAttributes wlanSecurityAttributes;
    }

    public struct WlanPhyRadioState
    {
        public WlanInterface.Dot11RadioState dot11HardwareRadioState;
        public WlanInterface.Dot11RadioState dot11SoftwareRadioState;
    }

    public struct WlanRadioState
    {
        public WlanPhyRadioState[] PhyRadioState;
    }
}
