namespace Business
{
    /// <summary>
    /// Product registration screen; only its type is used, to name the screen's status entry.
    /// </summary>
    public class ProductRegistrationBusiness
    {
    }
}
