using System.Collections.Generic;
using Entity;

namespace Business
{
    /// <summary>
    /// What every alert provider answers: whether it may run, its main alert and its custom flag.
    /// </summary>
    public interface IAlertBusiness
    {
        bool IsValid();
        Alert GetMainAlert(List<Alert> alerts);
        CustomFlagsEnum GetFlag();
    }
}
