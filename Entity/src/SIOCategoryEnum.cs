/*
 * Categories numbered 0 to 6, with NONE at -1 for no category.
 */
namespace Entity
{
    public enum SIOCategoryEnum : int { NONE = -1, BIOS = 0, FANS = 1, FPIO = 2, POWER_SUPPLY = 3, SYSTEM = 4, SYSTEM_VOLTAGE = 5, THERMALS = 6 }
}
