/*
 * User display and session values: DPI, high contrast, location, admin flag, session number,
 * active state.
 */
namespace Entity
{
	public class UserSettingsInfo
	{
		public float DPI { get; set; }
		public bool HighContrast { get; set; }
		public string Location { get; set; }
		public bool IsAdministrator { get; set; }
		public uint UserSession { get; set; }
		public bool IsActiveSession { get; set; }
	}
}
