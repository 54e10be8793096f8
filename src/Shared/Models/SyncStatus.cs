/*
 * Plain data holder pairing a Name with a long Revision.
 */
namespace Paprika.Shared.Models
{
	public class SyncStatus
	{
		public string Name { get; set; }
		public long Revision { get; set; }
	}
}
