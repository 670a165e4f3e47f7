using System;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Configuration
{
	public static class ConfigurationManager
	{
		/// <summary>
		/// 
		/// Checks if the version inside the package where NPNetwork manager is installed
		/// is supported to use the services
		/// 
		/// </summary>
		/// <returns>
		/// <c>true</c>, if platform version is supported, <c>false</c> otherwise.
		/// </returns>
		/// <param name="version">Version.</param>
		public static bool IsPlatformVersionValid(string version)
		{
			string minimumPlatformVersion = "1.5.7";
			// The minimum version or any newer version such as "1.5.8" passes.
			System.Version parsedVersion;
			if (System.Version.TryParse(version, out parsedVersion))
				return parsedVersion >= new System.Version(minimumPlatformVersion);
			return minimumPlatformVersion == version;
		}
	}
}
