using System.IO;
using System.Xml;
using DataInterface;

namespace Data
{
    public class DebugData : IDebugData
    {
        public const string DEBUG_FILENAME = "debug.xml";

        /// <summary>
        /// debug.xml in the install root, root "debug"; null when the file is absent.
        /// </summary>
        public XmlDocument GetDebugXml()
        {
            string debugPath = Path.Combine(Util.LSCRootPath, DEBUG_FILENAME);
            if (!File.Exists(debugPath))
            {
                return null;
            }

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(debugPath);
            return xml;
        }
    }
}
