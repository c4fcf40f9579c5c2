/*
 * Country codes with fixed numbers, with unknown at -1 for no match.
 */
namespace Entity
{
    public enum LocationEnum { unknown = -1, AU = 14, CA = 39, IE = 68, DE = 94, UK = 242, US = 244 };
}
