/*
 * Pairs a whole-second Unix time with its UTC DateTime. Every constructor ends in the int one, so
 * the DateTime is always rebuilt from the seconds.
 */
using System;

namespace ClientSDK.Utils
{
	public class UnixTimestamp
	{
		[JsonFx.Json.JsonConstructor]
		public UnixTimestamp(int epochSeconds)
		{
			EpochSeconds = epochSeconds;
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			DateTime = epoch.AddSeconds(epochSeconds);
		}

		public UnixTimestamp(DateTime timestamp)
			:this(GetEpochSeconds(timestamp))
		{
		}

		public UnixTimestamp()
			: this(DateUtils.ServerTime)
		{
		}

		[JsonFx.Json.JsonValue]
		public int EpochSeconds { get; private set; }

		public DateTime DateTime { get; private set; }

		public static int GetEpochSeconds(DateTime d)
		{
			// The cast truncates fractional seconds toward zero. The subtraction ignores Kind, so
			// a local DateTime is counted as if it were UTC.
			return (int)(d - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		public static int Now
		{
			get
			{
				return GetEpochSeconds(DateUtils.ServerTime);
			}
		}
	}
}
