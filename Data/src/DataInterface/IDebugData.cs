using System.Xml;

namespace DataInterface
{
    public interface IDebugData
    {
        /// <summary>
        /// Null when there is no debug file.
        /// </summary>
        XmlDocument GetDebugXml();
    }
}
