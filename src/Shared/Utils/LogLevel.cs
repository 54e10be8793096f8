/*
 * Log levels; by value Info comes before Debug, then Warn and Error.
 */
namespace Paprika.Shared.Utils
{
	enum LogLevel
	{
		Info,
		Debug,
		Warn,
		Error
	}
}
