/*
 * Wraps a single 64-bit flags value for module visibility.
 */
namespace Entity
{
	public class ModulesVisibilityInfo
	{
		public long flags { get; set; }
	}
}
