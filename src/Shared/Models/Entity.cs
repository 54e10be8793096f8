/*
 * Defines the base Entity with a numeric Id, SyncEntity with its sync fields, the string status
 * values, and two comparers that treat entities as equal when their Ids match. A new SyncEntity
 * starts Modified and unsynced. Its Uid is a fresh upper-case GUID string and its SyncHash a
 * SHA256 of another GUID. Its delete and dictionary methods throw unless a subclass overrides
 * them.
 */
using System.Collections.Specialized;
using Paprika.Shared.Extensions;

namespace Paprika.Shared.Models
{
	public class Entity
	{
		public long Id { get; set; }
	}

	public class SyncEntityStatus
	{
		public const string Modified = "modified";
		public const string Unmodified = "unmodified";
		public const string Deleted = "deleted";
		public const string Default = "default";
	}

	public class SyncEntity : Entity
	{
		public string Status { get; set; }
		public string Uid { get; set; }
		public bool IsSynced { get; set; }
		public string SyncHash { get; set; }

		public SyncEntity()
		{
			Status = SyncEntityStatus.Modified;
			Uid = GenerateUid();
			IsSynced = false;
			SyncHash = GenerateHash();
		}

		public virtual void DeleteEntity()
		{
			throw new System.NotImplementedException("Concrete subclasses of SyncEntity must implement DeleteEntity");
		}

		public virtual void DeleteEntityFromSync()
		{
			throw new System.NotImplementedException("Concrete subclasses of SyncEntity must implement DeleteEntityFromSync");
		}

		public virtual OrderedDictionary ToDictionary()
		{
			throw new System.NotImplementedException("Concrete subclasses of SyncEntity must implement ToDictionary");
		}

		public string GenerateUid()
		{
			return System.Guid.NewGuid().ToString().ToUpper();
		}

		public string GenerateHash()
		{
			return System.Guid.NewGuid().ToString().SHA256();
		}
	}

	/// <summary>
	/// OrderedDictionary uses this comparer for meal-type keys. Unsaved entities all have Id 0, so
	/// they compare equal to each other.
	/// </summary>
	public class EntityComparer : System.Collections.IEqualityComparer
	{
		public new bool Equals(object x, object y)
		{
			// Both arguments must be Entity instances: other types throw InvalidCastException, and
			// null throws when Id is read.
			var first = (Entity)x;
			var second = (Entity)y;
			return first.Id == second.Id;
		}

		public int GetHashCode(object obj)
		{
			var entity = (Entity)obj;
			return entity.Id.GetHashCode();
		}
	}
	/// <summary>
	/// Typed counterpart for generic collections of SyncEntity; it has the same Id-only rule, so
	/// null arguments throw here too.
	/// </summary>
	public class EntityComparer<T>
		: System.Collections.Generic.IEqualityComparer<T>
	where
		T : SyncEntity
	{
		public new bool Equals(T x, T y)
		{
			return x.Id == y.Id;
		}
		public int GetHashCode(T obj)
		{
			return obj.Id.GetHashCode();
		}
	}
}
