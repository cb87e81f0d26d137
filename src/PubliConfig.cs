using System;
using System.IO;

namespace Common
{
	/// <summary>
	/// Settings that Curl, Cffmpeg and Language read. A caller sets them before the first call;
	/// Curl reads CurlPath once, in its static constructor.
	/// </summary>
	public static class PubliConfig
	{
		// A folder that exists, for the ffmpeg copies and concat lists.
		public static string TempDir = Path.GetTempPath();

		public static string FFMPEGFilePath = "/usr/bin/ffmpeg";

		public static string CurlPath = "/usr/bin/curl";

		public static bool speedMode = false;

		// The overall download limit in KB/s, shared among the threads.
		public static float maxSpeed = 1000f;

		public static int MaxDownThreadNum = 4;

		public static int NowTask = 1;

		// A chunk attempt waits DLength*30 seconds.
		public static double DLength = 2;

		public static bool ForcedEnabled = false;

		public static string Language = "zh-cn";

		public static string LanguageDir = Path.Combine(AppContext.BaseDirectory, "Language");
	}
}
