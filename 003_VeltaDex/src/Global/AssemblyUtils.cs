using System;

namespace VeltaDex.Global
{
    public static class AssemblyUtils
    {
		// Build holds the days since 2000-01-01 and Revision half the seconds since midnight.
		public static DateTime GetVersionBuildDate(Version version)
		{
			DateTime result;

			DateTime bDate = DateTime.Parse("2000-01-01");
			result = bDate.AddDays(version.Build);
			// Example: Build 10 and Revision 1800 give 2000-01-11 01:00:00. A Version with fewer
			// than four parts reports -1 for the missing part.
			result = result.AddSeconds(version.Revision * 2);

			return result;
		}
    }
}
