namespace Entity
{
    /// <summary>
    /// Chooses between two collection methods, WMI and WIN; Namespace marks a call of a controller method.
    /// </summary>
    public enum MethodType : int { WMI = 0, WIN = 1, Namespace = 2 }
}
