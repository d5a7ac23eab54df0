/*
 * Holds the build's display version string and its integer build number.
 */
namespace GunStrider
{
	public static class GunVersion
	{
		public static string Name = "1.00.377";
		public static int Number = 377;
	}
}
