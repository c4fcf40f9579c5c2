namespace Business
{
    /// <summary>
    /// Warranty screen; only its type is used, to name the screen's status entry.
    /// </summary>
    public class WarrantyBusiness
    {
    }
}
