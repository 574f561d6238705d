// Stands in for Boomlagoon.JSON, a JSON asset. The game's scripts only name its namespace in a
// `using` line, so the namespace holds one empty placeholder type to exist.
namespace Boomlagoon.JSON
{
	internal class Placeholder
	{
	}
}
