/*
 * Two flags: whether system restore is disabled and whether fallback applies.
 */
namespace Entity
{
	public class ConfigurationHistoryInfo
	{
		public bool SystemRestoreDisabled { get; set; }
		public bool IsFallback { get; set; }
	}
}
