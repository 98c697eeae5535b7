/*
 * Compile-time constants recording the build's user, machine and time.
 */
namespace LogUtilsLib
{
	public static class BuildInfo
	{
		public const string USERNAME = "Jordan";
		public const string COMPUTERNAME = "buildhost.example";
		public const string BUILDDATE = "2012/01/12 14:49";
	};
}
