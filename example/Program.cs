/*
 * Main fills PubliConfig before any Curl, Cffmpeg or Language call reads it, downloads each URL
 * into a numbered part and hands an ffmpeg concat list of the parts to Cffmpeg. Exit code 2 means
 * bad usage, 1 a failed ffmpeg step and 0 success.
 */
using System;
using System.IO;
using System.Text;
using Common;

namespace Example
{
	// Downloads the given media files, merges them into one MP4 and extracts its audio as WAV.
	// Usage: dotnet run --project example -- OUTDIR URL [URL ...]
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: dotnet run --project example -- OUTDIR URL [URL ...]");
				return 2;
			}
			string outDir = Path.GetFullPath(args[0]);
			Directory.CreateDirectory(outDir);
			PubliConfig.TempDir = Path.GetTempPath();
			PubliConfig.FFMPEGFilePath = "/usr/bin/ffmpeg";
			PubliConfig.CurlPath = "/usr/bin/curl";
			PubliConfig.Language = "english";
			PubliConfig.LanguageDir = Path.Combine(outDir, "Language");

			Console.WriteLine(Language.getMsg("EasyDown_NewTask"));
			StringBuilder list = new StringBuilder();
			long length = 0;
			// args[1] becomes part1.mp4, args[2] part2.mp4 and so on, and their byte sizes are
			// summed for Merge.
			for (int i = 1; i < args.Length; i++)
			{
				string part = Path.Combine(outDir, string.Format("part{0}.mp4", i));
				Curl.DownFile(args[i], part);
				length += new FileInfo(part).Length;
				list.AppendLine(string.Format("file '{0}'", part));
			}
			Console.WriteLine(Language.getMsg("EasyDown_AreadyDown"));
			string mp4 = Path.Combine(outDir, "merged.mp4");
			string wav = Path.Combine(outDir, "merged.wav");
			// The || short-circuits, so GetAudio and the FileInfo of merged.mp4 passed to it run
			// only after Merge has succeeded.
			if (!Cffmpeg.Merge(list.ToString(), mp4, length) || !Cffmpeg.GetAudio(mp4, wav, new FileInfo(mp4).Length))
			{
				return 1;
			}
			Console.WriteLine(mp4);
			Console.WriteLine(wav);
			return 0;
		}
	}
}
