/*
 * Writes a fresh status XML file under the application data folder, listing nine screens, each
 * with status None. CreateSimpleTapXML builds the document in the static fields xmlDocument and
 * itemElement, and CreateNode fills the items element through those fields, so CreateNode only
 * works during that call. Each run overwrites the previous file.
 */
using System;
using System.IO;
using System.Xml;
using Aspect;

namespace Business
{
    [LogAspect]
    public static class SimpleTapBusiness
    {
        private static string APPDATA_LSC = "\\LSC\\Local Store\\";
        private static string LSC_STATUS_FILE = "lscStatus.xml";

        private static XmlDocument xmlDocument;
        private static XmlElement itemElement;

        public static void CreateSimpleTapXML()
        {
            xmlDocument = new XmlDocument(); //* create an xml document object.
            XmlDeclaration xmldecl;
            xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            XmlElement root = xmlDocument.DocumentElement;
            // DocumentElement is still null here, so the declaration is appended as the first
            // node.
            xmlDocument.InsertBefore(xmldecl, root);

            itemElement = xmlDocument.CreateElement("items"); //* create a child node.
            CreateNode("hardDriveScreen", "Storage devices", "None");
            CreateNode("memoryScreen", "Memory", "None");
            CreateNode("backupScreen", "Backup", "None");
            CreateNode("latestUpdatesScreen", "Software updates", "None");
            CreateNode("virusScreen", "Virus protection", "None");
            CreateNode("firewallScreen", "Firewall", "None");
            CreateNode("hardwareCheckScreen", "Hardware scan", "None");
            CreateNode("deviceManagerScreen", "Device manager", "None");
            CreateNode("warrantyScreen", "Warranty", "None");

            // The folder is created if it is missing so that Save does not fail on an absent
            // directory.
            DirectoryInfo dir = new DirectoryInfo(Util.AppDataPath + APPDATA_LSC);
            if (!dir.Exists)
            {
                dir.Create();
            }
            xmlDocument.Save(Util.AppDataPath + APPDATA_LSC + LSC_STATUS_FILE);
        }

        private static void CreateNode(string id, string label, string status)
        {
            XmlElement itemNode = xmlDocument.CreateElement("item");
            itemNode.SetAttribute("id", id);
            itemNode.SetAttribute("label", label);
            itemNode.SetAttribute("status", status);
            itemElement.AppendChild(itemNode);
            // Appending the same items element again moves it rather than duplicating it, so the
            // document keeps a single root.
            xmlDocument.AppendChild(itemElement);
        }
    }
}
