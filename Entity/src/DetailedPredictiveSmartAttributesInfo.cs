/*
 * One SMART attribute row: its name, numeric Id, status text, threshold and current value.
 */
namespace Entity
{
    public class DetailedPredictiveSmartAttributesInfo
    {
        public string Attribute { get; set; }
        public int Id { get; set; }
        public string Status { get; set; }
        public int Threshold { get; set; }
        public int Value { get; set; }
    }
}
