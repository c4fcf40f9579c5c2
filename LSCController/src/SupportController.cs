using Business;
using Entity;

namespace LSCController
{
    /// <summary>
    /// Support area: configuration history and click data.
    /// </summary>
    public class SupportController
    {
        public ConfigurationHistoryInfo GetConfigurationHistoryInformation()
        {
            return new ConfigurationHistoryBusiness().GetInformation();
        }

        /// <summary>
        /// The click data comes as the JSON of a ClickDataInfo.
        /// </summary>
        public void SaveClickData(string clickData)
        {
            new ClickDataBusiness().SafeSave(JsonUtil.FromJson<ClickDataInfo>(clickData));
        }
    }
}
