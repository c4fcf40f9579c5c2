namespace Entity
{
    /// <summary>
    /// Chooses between two collection methods, WMI and WIN.
    /// </summary>
    public enum MethodType : int { WMI = 0, WIN = 1 }
}
