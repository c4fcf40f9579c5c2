namespace Entity
{
    /// <summary>
    /// One test a diagnostic module offers. TestType is "E" or "Q".
    /// </summary>
    public class DiagnosticTest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Token { get; set; }
        public string TestType { get; set; }
    }
}
