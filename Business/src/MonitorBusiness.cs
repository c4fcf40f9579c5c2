using DataInterface;
using Entity;
using Entity.Attribute;
using System.IO;
using System;
using System.Reflection;

namespace Business
{
    /// <summary>
    /// Class that will encapsulate all logic and communication with Data
    /// </summary>
    public abstract class MonitorBusiness<T>
        where T : class
    {
        /// <summary>
        /// Passed on to DebugMonitorBusiness to find the mock data folder.
        /// </summary>
        protected DataInterface.IDataFactory DataFactory { get; private set; }

        /// <summary>
        /// Subclasses supply the lock object, so they control which instances serialize their
        /// loading.
        /// </summary>
        protected abstract object GetMyLock();

        /// <summary>
        /// Method must be implemented, and should have the instance method to retrieve data correctly
        /// </summary>
        /// <returns></returns>
        protected abstract T GetInfo();

        protected MonitorBusiness(IDataFactory dataFactory)
        {
            DataFactory = dataFactory;
        }

        public void ResetCache()
        {
            Logger.getInstance().info("Reseting cache for " + GetType().Name);
            CacheManager.Current.Remove(GenerateCacheKey());
        }

        /// <summary>
        /// Returns the informections from this business.
        /// </summary>
        /// <returns></returns>
        [CanExecute]
        public T GetInformation(bool resetCache)
        {
            // Stored on the shared CacheManager so that the parameterless GetInformation, called
            // from this assembly during the load, also skips the cache. The thread's earlier value
            // is put back once the load is done.
            bool wasResetingCache = CacheManager.Current.IsResetingCache;
            CacheManager.Current.IsResetingCache = resetCache;

            string key = GenerateCacheKey();

            T info = null;


            Logger.getInstance().info("Requesting lock of " + GetType().Name);
            // Cache check, load and store run under one lock, so concurrent callers trigger only
            // one GetInfo.
            lock (GetMyLock()) // This way we avoid two information at same time.
            {
                Logger.getInstance().info("Acquired lock of " + GetType().Name);

                if (resetCache)
                {
                    ResetCache();

                }
                else
                {
                    // Try to get information from cache 
                    info = CacheManager.Current.GetAs<T>(key);

                }

                // Also true after a reset, so a reset always reloads.
                if (info == null)
                {
                    Logger.getInstance().info("No cache information for " + GetType().Name + " trying to get from json file for debugging");

                    // A mock JSON file, if present, takes priority over real data.
                    info = TryGetFromJsonFile();

                    if (info == null)
                    {
                        Logger.getInstance().info("No json file for " + GetType().Name + " calling GetInfo");

                        info = GetInfo();

                    }

                    // A null result is stored as well, and a null entry is treated as a miss on
                    // the next call.
                    CacheManager.Current[key] = info;
                }

                Logger.getInstance().info("Unlocking " + GetType().Name);

            }

            CacheManager.Current.IsResetingCache = wasResetingCache;

            return info;
        }

        /// <summary>
        /// Changes the cached object in place. Does nothing when there is nothing in the cache, and
        /// it does not take the lock.
        /// </summary>
        protected void UpdateCacheProperty(Action<T> action)
        {
            string key = GenerateCacheKey();

            T cached = CacheManager.Current.GetAs<T>(key);

            if (cached != null)
            {

                action(cached);

            }


        }

        /// <summary>
        /// Call GetInformation(false)
        /// </summary>
        /// <returns></returns>
        public T GetInformation()
        {
            bool resetCache = false;

            // Only consider the resetCache flag if the caller is this assembly
            if(Assembly.GetCallingAssembly() == Assembly.GetExecutingAssembly())
            {
                resetCache = CacheManager.Current.IsResetingCache;
            }
            
            return GetInformation(resetCache);

        }

        /// <summary>
        /// One cache entry per concrete type, so all instances of a subclass share it.
        /// </summary>
        private string GenerateCacheKey()
        {
            return GetType().FullName;
        }

        private T TryGetFromJsonFile()
        {
            T result = null;

            string businessMockPath = DebugMonitorBusiness.GetBusinessMockPath(DataFactory);

            if(!String.IsNullOrEmpty(businessMockPath)){

                // The file name is the short type name, for example AlertsBusiness.json.
                string filepath = Path.Combine(businessMockPath, this.GetType().Name + ".json");

                if (File.Exists(filepath))
                {
                    try
                    {
                        using (FileStream fs = File.Open(filepath, FileMode.Open))
                        {
                            StreamReader sr = new StreamReader(fs);

                            string json = sr.ReadToEnd();

                            result = JsonUtil.FromJson<T>(json);

                        }
                       
                    }
                    catch (Exception ex)
                    {
                        // Eat the error but log and go on
                        ErrorHandler.getInstance().Handle(ex);

                        // A read or parse failure falls back to GetInfo.
                        result = null;
                    }



                }
                else
                {
                    Logger.getInstance().info("Business mock file for", this.GetType().Name, "does not exist:", filepath);
                }

            }

            return result;

        }

    }
}
