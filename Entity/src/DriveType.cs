/*
 * Drive kinds numbered 2 to 5; the values 0 and 1 have no member.
 */
namespace Entity
{
    public enum DriveType { REMOVABLE_DISK = 2, LOCAL_FIXED_DISK = 3, NETWORK_CONNECTION = 4, CDROM = 5 }
}
