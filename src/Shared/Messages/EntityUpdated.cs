using Paprika.Shared.Models;

namespace Paprika.Shared.Messages
{
	/// <summary>
	/// Message posted when an entity changes; QueueSync defaults to true so the change is synced.
	/// isSilent (a change written by sync itself) queues no sync.
	/// </summary>
	public class EntityUpdated
	{
		public Entity Entity { get; set; }
		public ChangeType Type { get; set; }
		public bool QueueSync { get; set; }
		public bool LoadedFromDb { get; set; }
		public EntityUpdated(Entity entity, ChangeType type, bool queueSync = true, bool isSilent = false, bool loadedFromDb = false)
		{
			Entity = entity;
			Type = type;
			QueueSync = queueSync && !isSilent;
			LoadedFromDb = loadedFromDb;
		}
	}
}
