using System.Collections.Generic;
using System.IO;
using System.Xml;
using Business.DataAccess.Interfaces;
using Entity;

namespace Business.DataAccess
{
    /// <summary>
    /// The module status file lscStatus.xml under the user's AppData,
    /// &lt;items&gt;&lt;item id label status/&gt;…&lt;/items&gt;. Each instance works on its own copy
    /// of the file in memory, loaded on first use; only SaveStatusInfo and DumpXMLInMemoryToFile
    /// write it back.
    /// </summary>
    public class StatusData : Data, IStatusData
    {
        private const string APPDATA_LSC = "\\LSC\\Local Store\\";
        private const string LSC_STATUS_FILE = "lscStatus.xml";

        private XmlDocument xmlInMemory;

        private static string StatusFolder
        {
            get { return Util.AppDataPath + APPDATA_LSC; }
        }

        private static string StatusFilePath
        {
            get { return StatusFolder + LSC_STATUS_FILE; }
        }

        /// <summary>
        /// The file as loaded, or an empty item list when there is no file.
        /// </summary>
        private XmlDocument XmlInMemory
        {
            get
            {
                if (xmlInMemory == null)
                {
                    XmlDocument xml = new XmlDocument();
                    xml.XmlResolver = null;
                    if (File.Exists(StatusFilePath))
                    {
                        xml.Load(StatusFilePath);
                    }
                    else
                    {
                        xml.AppendChild(xml.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
                        xml.AppendChild(xml.CreateElement("items"));
                    }
                    xmlInMemory = xml;
                }
                return xmlInMemory;
            }
        }

        public void ReplaceXMLInMemoryWithNewStatusList(List<StatusInfo> list)
        {
            XmlElement items = XmlInMemory["items"];
            items.RemoveAll();
            foreach (StatusInfo status in list)
            {
                items.AppendChild(CreateItem(status));
            }
        }

        /// <summary>
        /// A new list on each call, so the caller may add to it before saving.
        /// </summary>
        public List<StatusInfo> GetInformation()
        {
            List<StatusInfo> list = new List<StatusInfo>();
            foreach (XmlElement item in XmlInMemory["items"].GetElementsByTagName("item"))
            {
                list.Add(new StatusInfo(item.GetAttribute("id"), item.GetAttribute("label"), item.GetAttribute("status")));
            }
            return list;
        }

        /// <summary>
        /// Every check screen with status "None", as the status file is first created.
        /// </summary>
        public List<StatusInfo> NewStatusList()
        {
            return new List<StatusInfo>
            {
                new StatusInfo("hardDriveScreen", "Storage devices", "None"),
                new StatusInfo("memoryScreen", "Memory", "None"),
                new StatusInfo("backupScreen", "Backup", "None"),
                new StatusInfo("latestUpdatesScreen", "Software updates", "None"),
                new StatusInfo("virusScreen", "Virus protection", "None"),
                new StatusInfo("firewallScreen", "Firewall", "None"),
                new StatusInfo("hardwareCheckScreen", "Hardware scan", "None"),
                new StatusInfo("deviceManagerScreen", "Device manager", "None"),
                new StatusInfo("warrantyScreen", "Warranty", "None")
            };
        }

        /// <summary>
        /// Null when the file has no item with this id.
        /// </summary>
        public StatusInfo GetStatusValue(string id)
        {
            foreach (StatusInfo status in GetInformation())
            {
                if (StringUtil.Equals(status.Id, id))
                {
                    return status;
                }
            }
            return null;
        }

        public void SetStatusValue(StatusInfo status)
        {
            UpdateXMLInMemory(status);
        }

        /// <summary>
        /// Replaces the list in memory and writes it to the file.
        /// </summary>
        public void SaveStatusInfo(List<StatusInfo> listStatus)
        {
            ReplaceXMLInMemoryWithNewStatusList(listStatus);
            DumpXMLInMemoryToFile();
        }

        /// <summary>
        /// The label of the item with this id; null when there is none.
        /// </summary>
        public string TranslateFromId(string id)
        {
            StatusInfo status = GetStatusValue(id);
            return status == null ? null : status.Label;
        }

        /// <summary>
        /// Removes the file if there is one and empties the list in memory.
        /// </summary>
        public void Delete()
        {
            if (File.Exists(StatusFilePath))
            {
                File.Delete(StatusFilePath);
            }
            xmlInMemory = null;
        }

        /// <summary>
        /// Sets label and status of the item with the status's id in memory, adding the item when
        /// it is not there yet.
        /// </summary>
        public void UpdateXMLInMemory(StatusInfo status)
        {
            XmlElement items = XmlInMemory["items"];
            foreach (XmlElement item in items.GetElementsByTagName("item"))
            {
                if (StringUtil.Equals(item.GetAttribute("id"), status.Id))
                {
                    item.SetAttribute("label", status.Label);
                    item.SetAttribute("status", status.Status);
                    return;
                }
            }
            items.AppendChild(CreateItem(status));
        }

        public void DumpXMLInMemoryToFile()
        {
            Directory.CreateDirectory(StatusFolder);
            XmlInMemory.Save(StatusFilePath);
        }

        private XmlElement CreateItem(StatusInfo status)
        {
            XmlElement item = XmlInMemory.CreateElement("item");
            item.SetAttribute("id", status.Id);
            item.SetAttribute("label", status.Label);
            item.SetAttribute("status", status.Status);
            return item;
        }
    }
}
