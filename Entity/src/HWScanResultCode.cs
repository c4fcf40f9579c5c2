/*
 * Outcome of a hardware scan: passed, failed or cancelled, numbered 0 to 2.
 */
namespace Entity
{
    public enum HWScanResultCode { PASSED, FAILED, CANCELLED }
}
