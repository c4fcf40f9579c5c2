/*
 * Severity levels numbered 0 to 3 from informational to catastrophic; NONE is -1.
 */
namespace Entity
{
    public enum SIOTypeEnum : int { NONE = -1, INFORMATIONAL = 0, WARNING = 1, ERROR = 2, CATASTROPHIC_ERROR = 3 }
}
