/*
 * Three directions: forwards, backwards or both.
 */
namespace Paprika.Shared.Ingredients
{
	public enum Direction
	{
		Forwards,
		Backwards,
		Both
	}
}
