/*
 * Reads hardware event codes from a Windows event log, turns each into a code and timestamp pair,
 * and resolves codes against a description table loaded from an XML file in the application
 * folder. IndexSIOCodes builds that table keyed by code pattern, and FindSIOCodeInfo matches a
 * concrete code against the patterns, where an underscore in a pattern stands for any character.
 * ReadSuperIOEvents walks the log records, takes each record's hex binary payload and splits it
 * into a date and an ASCII code. Two other methods launch the monitor executable with a
 * command-line switch and block until it exits.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.Diagnostics.Eventing.Reader;

using DataInterface;
using Entity;

namespace Data
{
    /// <summary>
    /// Holds no instance state beyond its constants. Each method creates its own XML documents and
    /// readers, so the only ordering need is to build the table with IndexSIOCodes before passing
    /// it to FindSIOCodeInfo.
    /// </summary>
    public class SystemMonitorData : ISystemMonitorData
    {
        public const string SUPER_IO_CODES_FILENAME = "SuperIOCodes.xml";
        private const string SIO_EVENT_LOG_NAME = "Evritra-ThinkStation SIO";
        private const string THINK_STATION_SIO_MONITOR_EXECUTABLE_NAME = "ThinkStationSIOMonitor.exe";

        /// <summary>
        /// If the file cannot be loaded, the error is logged and an empty dictionary is returned.
        /// Each item is parsed in its own try, so an item with a missing attribute or element is
        /// logged and skipped without losing the others.
        /// </summary>
        public Dictionary<string, SIOCodeInfo> IndexSIOCodes()
        {
            Dictionary<string, SIOCodeInfo> codes = new Dictionary<string, SIOCodeInfo>();
            XmlDocument xmlCodes = new XmlDocument();
            // With no resolver, the loader does not fetch external entities or DTDs referenced by
            // the file.
            xmlCodes.XmlResolver = null;
            string codesPath = "";
            XmlNodeList nodes = null;
            SIOCodeInfo tmp_codeInfo = null;

            try
            {
                codesPath = Path.Combine(Util.LSCAppPath, SUPER_IO_CODES_FILENAME);
                xmlCodes.Load(codesPath);
                // The path is relative to the document node, so it selects item elements directly
                // under a root element named codes.
                nodes = xmlCodes.SelectNodes("codes/item");
            }
            catch (Exception e)
            {
                Logger.getInstance().error("Error while reading the", SUPER_IO_CODES_FILENAME, e);
                nodes = null;
            }

            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    try
                    {
                        // A non-numeric type or category throws FormatException and the item is
                        // skipped. A number with no matching enum member is still cast without
                        // error.
                        tmp_codeInfo = new SIOCodeInfo
                        {
                            Code = node.Attributes["code"].Value,
                            Description = node["tag"]["description"].InnerText,
                            Type = (SIOTypeEnum)Convert.ToInt32(node["type"].InnerText),
                            Category = (SIOCategoryEnum)Convert.ToInt32(node["category"].InnerText)
                        };

                        // The indexer is used instead of Add, so a repeated code replaces the
                        // earlier entry instead of throwing.
                        codes[tmp_codeInfo.Code] = tmp_codeInfo;
                    }
                    catch (Exception e)
                    {
                        Logger.getInstance().error(e);
                    }
                }
            }
            return codes;
        }

        /// <summary>
        /// For codes of two or more characters, only keys that start with the code's first two
        /// characters are tested. For example, code "A1B2" against key "A1_2" passes the prefix
        /// filter and then matches because position 2 is a wildcard. The result has
        /// CodeWithWildcards "A1_2" and Code "A1B2".
        /// </summary>
        public SIOCodeInfo FindSIOCodeInfo(string code, Dictionary<string, SIOCodeInfo> codes)
        {
            SIOCodeInfo codeInfo = null;
            try
            {
                IEnumerable<KeyValuePair<string, SIOCodeInfo>> codesEnum = codes;
                if (code.Length >= 2)
                {
                    codesEnum = codes.Where(c => c.Key.StartsWith(code.Substring(0, 2)));
                }

                // The loop does not break on a match, so when several patterns fit, the last one
                // in dictionary enumeration order wins.
                foreach (KeyValuePair<string, SIOCodeInfo> element in codesEnum)
                {
                    if (DoCodesMatch(code, element.Key))
                    {
                        codeInfo = element.Value.Clone();
                        codeInfo.CodeWithWildcards = element.Key;
                        codeInfo.Code = code;
                    }
                }

                //If even the wildcard search fails, assume the code is invalid
                if (codeInfo == null)
                {
                    // Unknown codes get a placeholder with type and category -1 and the
                    // INVALID return code, so callers always receive an entry unless an
                    // exception occurs.
                    codeInfo = new SIOCodeInfo
                    {
                        Code = code,
                        Description = "sio_invalid",
                        Type = SIOTypeEnum.NONE,
                        Category = SIOCategoryEnum.NONE,
                        ReturnCode = SIOCodeInfo.SIOCodeInfoReturnCode.INVALID
                    };
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the method returns whatever codeInfo holds at that
                // point. This is null when the failure comes before any match, as with a null code
                // or dictionary.
                Logger.getInstance().error(e);
            }

            return codeInfo;
        }

        /// <summary>
        /// Compares the strings one character at a time, ignoring case. An underscore matches any
        /// character only when it appears in the pattern. In the code it matches only an
        /// underscore. For example, "ab12" matches "A_12", but fails "A_1" because the lengths
        /// differ. Either argument being null gives false.
        /// </summary>
        public static bool DoCodesMatch(string code, string pattern)
        {
            bool isASuperIOCodeMatch = false;
            
            //Format check: Must be of equal length and not Null
            if (code != null && pattern != null && code.Length == pattern.Length)
            {
                isASuperIOCodeMatch = true;
                // The flag in the loop condition stops the scan at the first mismatching position.
                for (int i = 0; i < pattern.Length && isASuperIOCodeMatch != false; i++)
                {
                    char codeChar = char.ToLowerInvariant(code[i]);
                    char patternChar = char.ToLowerInvariant(pattern[i]);
                    if(patternChar != '_' && patternChar != codeChar)
                    {
                        isASuperIOCodeMatch = false;
                    }
                }
            }
            
            return isASuperIOCodeMatch;
        }

        /// <summary>
        /// Returns an empty list when the log does not exist. Each record's payload must be 32
        /// characters. The first 12 are decimal digits YYMMDDhhmmss, the next 8 are hex digits for
        /// four ASCII bytes, and the last 12 are not read. For example, "231105143000" followed by
        /// "41314232" gives 2023-11-05 14:30:00 with code "A1B2".
        /// </summary>
        public List<SIOEvent> ReadSuperIOEvents()
        {
            List<SIOEvent> superIOEvents = new List<SIOEvent>();
            if (HasSuperIOEventLog())
            {
                EventLogQuery logQuery = new EventLogQuery(SIO_EVENT_LOG_NAME, PathType.LogName);
                EventLogReader eventLogReader = null;
                try
                {
                    // The reader is created inside the try so that the finally block disposes it
                    // whether the loop ends normally or by exception.
                    eventLogReader = new EventLogReader(logQuery);                    
                    EventRecord eventRecord = eventLogReader.ReadEvent();

                    while (eventRecord != null)
                    {
                        try
                        {
                            string xml = eventRecord.ToXml();
                            // ReadDataFromXml returns an empty string on failure, which fails the
                            // 32-character check below, so the record is skipped.
                            string dataQuad = ReadDataFromXml(xml);
                            
                            //At this point dataQuad must contain 32 chars
                            if (dataQuad != null && dataQuad.Length == 32)
                            {
                                //TIMESTAMP INFORMATION, 1st 12 chars
                                DateTime? timestamp = StringToDateTime(dataQuad.Substring(0, 12));
                                // The fallback uses the SystemTime attribute of the record's own
                                // TimeCreated element.
                                if (!timestamp.HasValue)
                                {
                                    //If failed to convert, try to extract date from the xml data
                                    timestamp = ReadEventDatetimeFromXml(xml);
                                }

                                //SUPER IO INFORMATION, 8 chars after the timestamp [ASCII Hex]
                                string superIOCode = Encoding.ASCII.GetString(FromHex(dataQuad.Substring(12, 8)));

                                // An event with no readable date is skipped; the others are still read.
                                if (timestamp.HasValue)
                                {
                                    superIOEvents.Add(
                                        new SIOEvent
                                        {
                                            Code = superIOCode,
                                            Timestamp = timestamp.Value
                                        });
                                }
                            }
                        }
                        catch (EventLogException logException)
                        {
                            Logger.getInstance().error("Error formating Event Log description:", logException.Message);
                        }
                        // ReadEvent returns null once no records remain, which ends the loop.
                        eventRecord = eventLogReader.ReadEvent();
                    }
                }
                catch (EventLogNotFoundException notFoundException)
                {
                    // Events collected before this exception are still returned.
                    Logger.getInstance().error("Error while trying to read Super IO event logs. Reason:", notFoundException);
                }
                finally
                {
                    if (eventLogReader != null)
                    {
                        eventLogReader.Dispose();
                    }
                }
            }

            return superIOEvents;
        }

        /// <summary>
        /// Does nothing when the executable is not present in the application folder. The argument
        /// string is passed with its leading space.
        /// </summary>
        public void ForceNewEventsRetrieval()
        {
            string thinkStationSIOMonitorPath = Path.Combine(Util.LSCAppPath, THINK_STATION_SIO_MONITOR_EXECUTABLE_NAME);
            if (File.Exists(thinkStationSIOMonitorPath))
            {
                // The call runs the monitor and waits for it to exit.
                Util.RunApplicationAndWaitForExit(thinkStationSIOMonitorPath, " -sync", true);
            }
        }

        /// <summary>
        /// The flag selects the " -start" or " -stop" switch. As with the sync call, nothing
        /// happens when the executable is missing.
        /// </summary>
        public void StartStopSystemMonitorSWProcess(bool enabled)
        {
            string thinkStationSIOMonitorPath = Path.Combine(Util.LSCAppPath, THINK_STATION_SIO_MONITOR_EXECUTABLE_NAME);
            if (File.Exists(thinkStationSIOMonitorPath))
            {
                Util.RunApplicationAndWaitForExit(thinkStationSIOMonitorPath, enabled ? " -start" : " -stop", true);
            }
        }

        /// <summary>
        /// Takes six two-digit fields and adds 2000 to the year, so "99" becomes 2099. For example,
        /// "231105143000" gives 2023-11-05 14:30:00. Non-digit text raises FormatException, and an
        /// out-of-range field such as month 13 raises ArgumentOutOfRangeException. Both are logged
        /// and produce null.
        /// </summary>
        private static DateTime? StringToDateTime(string dateTimeStr)
        {
            DateTime? result = null;            
            try
            {
                //[0-1] YY
                int year = Convert.ToInt16(dateTimeStr.Substring(0, 2));
                //[2-3] MM
                int month = Convert.ToInt16(dateTimeStr.Substring(2, 2));
                //[4-5] DD
                int day = Convert.ToInt16(dateTimeStr.Substring(4, 2));
                //[6-7] HH
                int hour = Convert.ToInt16(dateTimeStr.Substring(6, 2));
                //[8-9] MM
                int minute = Convert.ToInt16(dateTimeStr.Substring(8, 2));
                //[10-11] SS
                int second = Convert.ToInt16(dateTimeStr.Substring(10, 2));

                // This constructor leaves the DateTime kind Unspecified, so no time zone is
                // attached.
                result = new DateTime(2000 + year, month, day, hour, minute, second);
            }
            catch(ArgumentException e)
            {
                Logger.getInstance().error(e);
            }
            catch (FormatException e)
            {
                Logger.getInstance().error(e);
            }
            catch (OverflowException e)
            {
                Logger.getInstance().error(e);
            }

            return result;
        }
        
        /// <summary>
        /// Converts each pair of hex digits to one byte, so "4142" gives {0x41, 0x42}. An odd
        /// trailing character is dropped by the integer division. A non-hex pair throws
        /// FormatException to the caller.
        /// </summary>
        private static byte[] FromHex(string hex)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return data;
        }

        /// <summary>
        /// Returns the text of Event/EventData/Binary. A missing Binary element is logged
        /// specifically. A missing Event or EventData element throws inside the try and is logged
        /// by the general catch. In every failure case the empty string is returned.
        /// </summary>
        private string ReadDataFromXml(string xml)
        {
            string data = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                XmlElement root = xmlDoc["Event"]["EventData"]["Binary"];
                if (root != null)
                {
                    data = root.InnerText;
                }
                else
                {
                    Logger.getInstance().error("Unable to find properties Event/EventData/Binary in xml - " + xml);
                }
            }
            catch (Exception e)
            {
                Logger.getInstance().error("Unable to parse event xml data. " + xml + "\n" + e.Message);
            }

            return data;
        }

        /// <summary>
        /// Returns null on any failure. A missing System or TimeCreated element surfaces as
        /// NullReferenceException and is logged.
        /// </summary>
        private DateTime? ReadEventDatetimeFromXml(string xml)
        {
            DateTime? result = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);

                if (xmlDoc["Event"]["System"]["TimeCreated"].HasAttribute("SystemTime"))
                {
                    string systemTime = xmlDoc["Event"]["System"]["TimeCreated"].GetAttribute("SystemTime");
                    if (systemTime != null && systemTime.Length >= 0)
                    {
                        // RoundtripKind keeps the offset marker of the ISO 8601 text, so a
                        // trailing Z yields a Utc-kind value.
                        result = DateTime.Parse(systemTime, null, DateTimeStyles.RoundtripKind);
                    }
                }
            }
            catch (ArgumentException e)
            {
                Logger.getInstance().error("Event has an invalid date format in Event/System/TimeCreated[SystemTime]. Xml read: " + xml + "\n" + e.Message);
            }
            catch (FormatException e)
            {
                Logger.getInstance().error("Event has an invalid date format in Event/System/TimeCreated[SystemTime]. Xml read: " + xml + "\n" + e.Message);
            }
            catch (NullReferenceException e)
            {
                Logger.getInstance().error("Unable to find event date in Event/System/TimeCreated[SystemTime]. Xml read: " + xml + "\n" + e.Message);
            }
            catch (Exception e)
            {
                Logger.getInstance().error("Unable to read event date. Xml read: " + xml + "\n" + e.Message);
            }

            return result;
        }

        public bool HasSuperIOEventLog()
        {
            // This checks the local machine for a log with the fixed name. ReadSuperIOEvents
            // relies on it to return an empty list instead of opening a missing log.
            return EventLog.Exists(SIO_EVENT_LOG_NAME);
        }
    }    
}
