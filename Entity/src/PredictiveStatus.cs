namespace Entity
{
    /// <summary>
    /// Values of PredictiveDeviceInfo.Status, compared as plain ints.
    /// </summary>
    public static class PredictiveStatus
    {
        public const int Failed = 1;
        public const int Unsupported = 2;
    }
}
