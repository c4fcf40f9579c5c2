/*
 * Builds a DebugInfo from the debug XML document that the data layer supplies. Each public
 * property of DebugInfo is filled from the child element of the root "debug" element that has the
 * same name. Boolean properties come from integers, where non-zero means true; int properties come
 * from integers; all others get the raw text. Values that do not parse leave the property at its
 * default. GetBusinessMockPath builds a short-lived instance on its first call and caches
 * BusinessMockPath in static fields for every later call.
 */
using System;
using Entity;
using Entity.Attribute;
using Aspect;
using DataInterface;
using System.Xml;
using System.Reflection;

namespace Business
{
    [CanExecute]
    [LogAspect]
    public class DebugMonitorBusiness : MonitorBusiness<DebugInfo>
    {
        /// <summary>
        /// Cache flag for GetBusinessMockPath, read without taking a lock.
        /// </summary>
        static volatile bool businessMockPathRetrieved = false;
        /// <summary>
        /// Cached path; stays null when the setting is absent or loading it failed.
        /// </summary>
        static string businessMockPath = null;
        /// <summary>
        /// One lock object for the whole class, so every instance returns the same lock from
        /// GetMyLock.
        /// </summary>
        static object debugLock = new object();

        private IDebugData debugData;

        public DebugMonitorBusiness(IDataFactory dataFactory) : base(dataFactory)
        {
            // The factory may return null; GetInfo checks for that and then returns a default
            // DebugInfo.
            debugData = dataFactory.GetDebugData();
        }

        protected override object GetMyLock()
        {
            return debugLock;
        }

        protected override DebugInfo GetInfo()
        {
            DebugInfo debugInfo = new DebugInfo();

            XmlDocument doc = null;
            // With no data source, or no XML document from it, the result keeps every default
            // value.
            if (debugData != null)
            {
                doc = debugData.GetDebugXml();
            }

            if (doc != null)
            {
                if (doc["debug"] != null)
                {
                    // Matching works by reflection, so a new DebugInfo property is read from the
                    // XML element of the same name without any change here.
                    PropertyInfo[] props = typeof(DebugInfo).GetProperties();
                    foreach (PropertyInfo prop in props)
                    {
                        // Each property has its own try, so one bad element is reported and the
                        // remaining properties are still filled.
                        try
                        {
                            if (doc["debug"][prop.Name] != null)
                            {
                                String rawValue = doc["debug"][prop.Name].InnerText;
                                if (prop.PropertyType.Equals(typeof(Boolean)))
                                {
                                    int i;
                                    // For example, "1" or "-3" gives true and "0" gives false;
                                    // text such as "yes" fails to parse and leaves the default.
                                    if (Int32.TryParse(rawValue, out i))
                                    {
                                        prop.SetValue(debugInfo, i != 0, null);
                                    }
                                }
                                else if (prop.PropertyType.Equals(typeof(int)))
                                {
                                    int i;
                                    if (Int32.TryParse(rawValue, out i))
                                    {
                                        prop.SetValue(debugInfo, i, null);
                                    }
                                }
                                else
                                {
                                    // A property of any other type gets the string as it stands;
                                    // if it cannot hold a string, SetValue throws and the catch
                                    // below reports it.
                                    prop.SetValue(debugInfo, rawValue, null);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorHandler.getInstance().Handle(e);
                        }
                    }
                }
            }

            return debugInfo;
        }

        internal static string GetBusinessMockPath(IDataFactory dataFactory)
        {
            if (!businessMockPathRetrieved)
            {
                try
                {
                    DebugMonitorBusiness debugMonitorBusiness = new DebugMonitorBusiness(dataFactory);
                    // GetInfo is called directly on a fresh instance, which re-reads the XML.
                    DebugInfo debugInfo = debugMonitorBusiness.GetInfo();
                    businessMockPath = debugInfo.BusinessMockPath;
                }
                catch (Exception e)
                {
                    ErrorHandler.getInstance().Handle(e);
                    // Any failure is reported and treated as having no mock path.
                    businessMockPath = null;
                }
                // Set once the load is done, so a concurrent first call loads the path itself
                // instead of reading null; a failed load is never retried.
                businessMockPathRetrieved = true;
            }
            return businessMockPath;
        }
    }
}
