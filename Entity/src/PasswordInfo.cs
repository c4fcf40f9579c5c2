/*
 * Account password details: full name, whether a password is required, and two resume settings as
 * strings.
 */
namespace Entity
{
    public class PasswordInfo
    {
        public string FullName { get; set; }
        public bool PsswordRequired { get; set; }
        public string ActiveResumeLogon { get; set; }
        public string ActiveResumeScreen { get; set; }
    }
}
