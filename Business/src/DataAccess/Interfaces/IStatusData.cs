/*
 * Data-access contract for the module status list: read items, look them up and translate them by
 * id, update or replace them in memory, then dump, save or delete the stored list.
 */
using System.Collections.Generic;
using Entity;

namespace Business.DataAccess.Interfaces
{
    public interface IStatusData : IData
    {
        void ReplaceXMLInMemoryWithNewStatusList(List<StatusInfo> list);
        List<StatusInfo> GetInformation();
        List<StatusInfo> NewStatusList();
        StatusInfo GetStatusValue(string id);
        void SetStatusValue(StatusInfo status);
        void SaveStatusInfo(List<StatusInfo> listStatus);
        string TranslateFromId(string id);
        void Delete();
        void UpdateXMLInMemory(StatusInfo status);
        void DumpXMLInMemoryToFile();
    }
}
