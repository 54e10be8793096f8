/*
 * New, Create and Insert have the same value as Add, so each compares equal to it.
 */
using Paprika.Shared.Models;

namespace Paprika.Shared.Messages
{
	public enum ChangeType
	{
		Add,
		Remove,
		Update,
		New = Add,
		Create = Add,
		Insert = Add
	}
}
