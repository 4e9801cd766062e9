using System;
using ClientSDK.Utils;
using JsonFx.Json;

namespace ClientSDK.Renrevel
{
	// Class that represents a VersionData object
	public class VersionData
	{
		// Copying the constructor
		public VersionData(VersionData versionData)
		{
			Major = versionData.Major;
			Minor = versionData.Minor;
			Revision = versionData.Revision;
		}

		// Version data constructor
		[JsonConstructor]
		public VersionData(string versionString)
		{
			// A missing, undefined or "0" version is treated as version 1.0.0
			if (string.IsNullOrEmpty(versionString) || versionString == "undefined" || versionString == "0")
			{
				// The fallback goes through the same int.Parse steps as any other input. Any part
				// that is not a number, such as "1.x", throws FormatException. Parts after the
				// third are ignored, and missing parts stay 0.
				versionString = "1.0.0";
			}

			// Parse the version string
			string[] parts = versionString.Split('.');

			// Set the major version
			Major = int.Parse(parts[0]);

			// If the version is bigger than 1 then the minor version is set
			if (parts.Length > 1)
				Minor = int.Parse(parts[1]);

			// If the version length is bigger than 2 then the revision is set
			if (parts.Length > 2)
				Revision = int.Parse(parts[2]);
		}

		// Accessors

		// Major version
		public int Major { get; protected set; }

		// Minor version
		public int Minor { get; protected set; }

		// Revision
		public int Revision { get; protected set; }

		// Compares equality to major only
		public int CompareToMajor(VersionData versionData)
		{
			return Major.CompareTo(versionData.Major);
		}

		// Compares equality to major and minor
		public int CompareToMinor(VersionData versionData)
		{
			int comparison = Major.CompareTo(versionData.Major);
			if (comparison == 0)
				comparison = Minor.CompareTo(versionData.Minor);
			return comparison;
		}

		// Compares equality to major and minor and revision
		public int CompareToRevision(VersionData versionData)
		{
			// Parts are compared as numbers in order, so 1.10.0 is newer than 1.9.5 because 10 >
			// 9. A plain string compare would order them the other way.
			int comparison = Major.CompareTo(versionData.Major);
			if (comparison == 0)
				comparison = Minor.CompareTo(versionData.Minor);
			if (comparison == 0)
				comparison = Revision.CompareTo(versionData.Revision);
			return comparison;
		}

		/// <summary>
		/// JsonValue makes JsonFx write the comparison as its full three-part string, which the string
		/// constructor can read back.
		/// </summary>
		[JsonValue]
		public override string ToString()
		{
			return ToRevisionString();
		}

		public string ToMajorString()
		{
			return string.Format("{0}", Major);
		}

		public string ToMinorString()
		{
			return string.Format("{0}.{1}", Major, Minor);
		}

		public string ToRevisionString()
		{
			// Missing parts print as 0, so a parsed "2" comes back out as "2.0.0".
			return string.Format("{0}.{1}.{2}", Major, Minor, Revision);
		}
	}
}
