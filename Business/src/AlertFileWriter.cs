/*
 * Stores alerts in an XML file under Util.ProgramDataLSCPath and reads them back. CreateAlertFile
 * turns each non-null Alert into an element through CreateAlert, which reflects over Alert's
 * public properties, and then overwrites the whole file. GetAlertList, GetAlert and RemoveAlert
 * reload the file and read fields by fixed child names. Every public method except CreateAlert
 * replaces the shared static xmlDocument, and CreateAlert builds its element in whatever document
 * is current, so one must already be set. The read methods map 1 and 0 back to booleans and leave
 * empty boolean fields at the Alert's defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Entity;

namespace Business
{
    public static class AlertFileWriter
    {
        private static string LSC_ALERT_FILE = "alerts.xml";
        private static string ROOT_NODE = "lstAlerts";
        private static string CHILD_NODE = "alert";
        /// <summary>
        /// Shared by all methods; elements made by CreateAlert belong to this document and can only
        /// be appended to it.
        /// </summary>
        private static XmlDocument xmlDocument;
        /// <summary>
        /// Holds the root made by the latest CreateAlertFile; no read method uses it.
        /// </summary>
        private static XmlElement itemElement;

        /// <summary>
        /// Null entries are skipped, so the saved file can hold fewer alerts than the list passed
        /// in.
        /// </summary>
        private static List<XmlElement> ConvertToNodes(List<Alert> lstAlerts)
        {
            List<XmlElement> newNodes = new List<XmlElement>();
            foreach (Alert alert in lstAlerts)
            {
                if (alert != null)
                {
                    newNodes.Add(CreateAlert(alert));
                }
            }
            return newNodes;
        }

        public static void CreateAlertFile(List<Alert> lstAlerts)
        {
            // Must be assigned before ConvertToNodes runs, because CreateAlert creates its
            // elements in this document.
            xmlDocument = new XmlDocument();
            List<XmlElement> newNodes = ConvertToNodes(lstAlerts);

            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
            // DocumentElement is null on the new document, so InsertBefore places the declaration
            // as its first node.
            XmlElement root = xmlDocument.DocumentElement;
            xmlDocument.InsertBefore(xmldecl, root);
            itemElement = xmlDocument.CreateElement(ROOT_NODE);
            // The root is attached before the nodes, so an empty list still saves an empty root.
            xmlDocument.AppendChild(itemElement);

            foreach (XmlElement node in newNodes)
            {
                itemElement.AppendChild(node);
            }

            // The folder is created when missing, and Save then replaces any earlier file, so the
            // list passed in becomes the complete stored set.
            DirectoryInfo directoryInfo = new DirectoryInfo(Util.ProgramDataLSCPath);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            xmlDocument.Save(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE));
        }

        /// <summary>
        /// Every public Alert property becomes a child element named by the property name with a
        /// lower-case first letter, as the read methods look them up; true and false become 1 and 0,
        /// and null values become empty strings. Depends on xmlDocument already being set.
        /// </summary>
        public static XmlElement CreateAlert(Alert alert)
        {
            XmlElement item = xmlDocument.CreateElement(CHILD_NODE);
            // The read methods find each child by name, so the order in which GetProperties yields
            // the properties does not matter to them.
            PropertyInfo[] props = typeof(Alert).GetProperties();
            string value = string.Empty;

            //for each property atribute
            foreach (PropertyInfo prop in props)
            {
                object propertyValue = prop.GetValue(alert, null);
                if (propertyValue != null)
                {
                    value = propertyValue is bool ? Convert.ToInt32(propertyValue).ToString() : propertyValue.ToString();
                }
                else
                {
                    value = "";
                }
                item.AppendChild(xmlDocument.CreateElement(char.ToLower(prop.Name[0]) + prop.Name.Substring(1))).InnerText = value;
            }

            return item;
        }

        /// <summary>
        /// Returns an empty list when the file is absent. A load or parse failure, or an alert that
        /// lacks one of the expected child elements, is passed to ErrorHandler, and the alerts read
        /// before it are still returned.
        /// </summary>
        public static List<Alert> GetAlertList()
        {
            xmlDocument = new XmlDocument();
            // External resources the file refers to, such as a DTD, are not fetched.
            xmlDocument.XmlResolver = null;
            List<Alert> alertList = new List<Alert>();

            if (File.Exists(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE)))
            {
                try
                {
                    xmlDocument.Load(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE));
                    Alert newAlert;

                    // Each child of the lstAlerts root is read as one alert. A missing root makes
                    // this line throw, and the catch below handles it.
                    foreach (XmlNode item in xmlDocument[ROOT_NODE])
                    {
                        newAlert = new Alert();
                        newAlert.Category = item["category"].InnerText;
                        newAlert.Description = item["description"].InnerText;
                        newAlert.Id = item["id"].InnerText;
                        // An empty value, as CreateAlert writes for null, leaves Ignored at its
                        // default; otherwise "1" gives true and "0" gives false.
                        if (item["ignored"].InnerText != "")
                        {
                            newAlert.Ignored = Convert.ToBoolean(Convert.ToInt32(item["ignored"].InnerText));
                        }
                        newAlert.Menu = item["menu"].InnerText;
                        newAlert.Module = item["module"].InnerText;
                        newAlert.ImgToken = item["imgToken"].InnerText;
                        // Unlike the flags, an empty or non-numeric value here throws and ends the
                        // loop.
                        newAlert.RemindMeType = Convert.ToInt32(item["remindMeType"].InnerText);
                        newAlert.RemindMeDate = item["remindMeDate"].InnerText;
                        newAlert.TargetPipe = item["targetPipe"].InnerText;
                        newAlert.Title = item["title"].InnerText;
                        newAlert.Type = item["type"].InnerText;
                        if (item["visible"].InnerText != "")
                        {
                            newAlert.Visible = Convert.ToBoolean(Convert.ToInt32(item["visible"].InnerText));
                        }

                        alertList.Add(newAlert);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandler.getInstance().Handle(ex);
                }
            }

            return alertList;
        }

        /// <summary>
        /// Removes only the first alert whose id equals the argument and saves only when one was
        /// found. Unlike GetAlertList, this method lets a missing file or a parse error throw to
        /// the caller.
        /// </summary>
        public static void RemoveAlert(string alertCategoryType)
        {
            xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;

            xmlDocument.Load(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE));
            XmlNode nodeToRemove = null;
            foreach (XmlNode item in xmlDocument[ROOT_NODE])
            {
                if (item["id"].InnerText == alertCategoryType)
                {
                    nodeToRemove = item;
                    break;
                }
            }

            if (nodeToRemove != null)
            {
                xmlDocument[ROOT_NODE].RemoveChild(nodeToRemove);
                xmlDocument.Save(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE));
            }
        }

        /// <summary>
        /// Looks up the first alert whose id equals the argument. When none matches, a new Alert
        /// with default values is returned rather than null. A missing file throws to the caller.
        /// </summary>
        public static Alert GetAlert(string alertCategoryType)
        {
            xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;

            xmlDocument.Load(Path.Combine(Util.ProgramDataLSCPath, LSC_ALERT_FILE));
            Alert alert = new Alert();
            foreach (XmlNode item in xmlDocument[ROOT_NODE])
            {
                if (item["id"].InnerText == alertCategoryType)
                {
                    alert.Category = item["category"].InnerText;
                    alert.Description = item["description"].InnerText;
                    alert.Id = item["id"].InnerText;
                    if (item["ignored"].InnerText != "")
                    {
                        alert.Ignored = Convert.ToBoolean(Convert.ToInt32(item["ignored"].InnerText));
                    }
                    alert.Menu = item["menu"].InnerText;
                    alert.Module = item["module"].InnerText;
                    alert.RemindMeType = Convert.ToInt32(item["remindMeType"].InnerText);
                    alert.RemindMeDate = item["remindMeDate"].InnerText;
                    alert.TargetPipe = item["targetPipe"].InnerText;
                    alert.Title = item["title"].InnerText;
                    alert.Type = item["type"].InnerText;

                    if (item["visible"].InnerText != "")
                    {
                        alert.Visible = Convert.ToBoolean(Convert.ToInt32(item["visible"].InnerText));
                    }
                    break;
                }
            }

            return alert;
        }

    }
}
