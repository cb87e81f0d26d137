/*
 * Runs Cffmpeg against real clips that ffmpeg generates, then measures the results with ffprobe or
 * by reading file headers. The tests share the "Common" collection with the other classes that
 * change the static PubliConfig, so xUnit runs them one at a time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Common;
using Xunit;

namespace Common.Tests
{
	[Collection("Common")]
	public class CffmpegTests
	{
		/// <summary>
		/// Stderr is drained asynchronously while stdout is read, so a child that writes a lot to
		/// stderr cannot block on a full pipe. Any nonzero exit code fails the calling test.
		/// </summary>
		private static string Run(string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using Process process = Process.Start(info);
			process.StandardError.ReadToEndAsync();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Assert.Equal(0, process.ExitCode);
			return output;
		}

		private static string MakeClip(string dir, string name, double seconds)
		{
			string path = Path.Combine(dir, name);
			// Builds a test-pattern video with a sine-tone audio track of the given length.
			// InvariantCulture keeps 1.5 written as "1.5" whatever the machine locale.
			Run("ffmpeg", string.Format(CultureInfo.InvariantCulture, "-v error -y -f lavfi -i testsrc=duration={0}:size=160x120:rate=25 -f lavfi -i sine=duration={0} -c:v libx264 -c:a aac -shortest \"{1}\"", seconds, path));
			return path;
		}

		private static double Duration(string path)
		{
			// ffprobe prints only the container duration in seconds, which is parsed with the
			// invariant culture.
			return double.Parse(Run("ffprobe", string.Format("-v error -show_entries format=duration -of csv=p=0 \"{0}\"", path)), CultureInfo.InvariantCulture);
		}

		[Fact]
		public void MergeJoinsTheListedParts()
		{
			string dir = Directory.CreateTempSubdirectory("merge").FullName;
			string first = MakeClip(dir, "a.mp4", 1);
			string second = MakeClip(dir, "b.mp4", 1.5);
			// The concat list takes the same "file '...'" line form that the example program
			// builds.
			string list = string.Format("file '{0}'\nfile '{1}'\n", first, second);
			string merged = Path.Combine(dir, "merged.mp4");
			// TempDir points at a folder that does not exist yet, so the later assert can show
			// that Merge created it.
			PubliConfig.TempDir = Path.Combine(dir, "temp");
			Assert.True(Cffmpeg.Merge(list, merged, new FileInfo(first).Length + new FileInfo(second).Length));
			// Clips of 1 s and 1.5 s should merge to about 2.5 s, within 0.1 s.
			Assert.Equal(Duration(first) + Duration(second), Duration(merged), 0.1);
			// Merge creates TempDir for the concat list it writes there.
			Assert.True(Directory.Exists(PubliConfig.TempDir));
		}

		[Fact]
		public void FailedFfmpegRunReturnsFalse()
		{
			string dir = Directory.CreateTempSubdirectory("fail").FullName;
			string clip = Path.Combine(dir, "a.mp4");
			File.WriteAllText(clip, "not media");
			// The list names a file that is not there, so ffmpeg fails and Merge must report
			// false.
			Assert.False(Cffmpeg.Merge(string.Format("file '{0}'\n", Path.Combine(dir, "missing.mp4")), Path.Combine(dir, "merged.mp4"), 10));
			Assert.False(Cffmpeg.GetAudio(clip, Path.Combine(dir, "a.wav"), 10));
		}

		[Fact]
		public void GetAudioWritesWave()
		{
			string dir = Directory.CreateTempSubdirectory("audio").FullName;
			string clip = MakeClip(dir, "a.mp4", 1);
			string wav = Path.Combine(dir, "a.wav");
			Assert.True(Cffmpeg.GetAudio(clip, wav, new FileInfo(clip).Length));
			// A WAV file is a RIFF container: bytes 0–3 read "RIFF" and bytes 8–11 read "WAVE".
			byte[] header = File.ReadAllBytes(wav)[0..12];
			Assert.Equal("RIFF", Encoding.ASCII.GetString(header, 0, 4));
			Assert.Equal("WAVE", Encoding.ASCII.GetString(header, 8, 4));
		}
	}
}
