using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Common
{
	public static class Cffmpeg
	{
		// Common.Cffmpeg
		public static bool Merge(string Files, string ToFilesPath, long FileLength)
		{
			// ffmpeg runs from a randomly named copy. This lets CloseProcess kill only this
			// instance by its process name.
			string ffmpegCopyPath = "";
			string concatListPath = "";
			bool result;
			try
			{
				// The wait limit in milliseconds grows with the input size: 100 s, 150 s or 300 s.
				int timeout;
				if (FileLength > 214572800L) timeout = 300000;
				else if (FileLength > 114572800L) timeout = 150000;
				else timeout = 100000;
				Process process;
				// There is no retry limit. A run that keeps timing out is killed and started
				// again, each time with 600 ms more to wait.
				while (true)
				{
					ffmpegCopyPath = Path.Combine(PubliConfig.TempDir, new Random().NextDouble().ToString() + ".exe");
					concatListPath = Path.Combine(PubliConfig.TempDir, new Random().NextDouble().ToString());
					if (!new FileInfo(concatListPath).Directory.Exists)
					{
						Directory.CreateDirectory(new FileInfo(concatListPath).DirectoryName);
					}
					File.WriteAllText(concatListPath, Files);
					process = new Process();
					File.Copy(PubliConfig.FFMPEGFilePath, ffmpegCopyPath);
					Thread.Sleep(1000);
					process.StartInfo.FileName = ffmpegCopyPath;
					process.StartInfo.ErrorDialog = false;
					// The concat demuxer reads the list written to concatListPath. "-safe 0" allows
					// absolute paths in that list.
					process.StartInfo.Arguments = string.Format(" -f concat -safe 0 -y -i \"{0}\" -v quiet -c copy -strict experimental -f mp4 -copy_unknown -y \"{1}\"", concatListPath, ToFilesPath);
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.CreateNoWindow = false;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();
					if (process.WaitForExit(timeout))
					{
						break;
					}
					timeout += 600;
					// The process name is the copy's file name without ".exe".
					Cffmpeg.CloseProcess(ffmpegCopyPath.Replace(".exe", ""));
					// The killed run's copy and list are removed before the next pass.
					try
					{
						File.Delete(ffmpegCopyPath);
						File.Delete(concatListPath);
					}
					catch
					{
					}
				}
				// A non-zero exit code means ffmpeg wrote no merged file.
				result = process.ExitCode == 0;
				process.Close();
			}
			catch
			{
				result = false;
			}
			finally
			{
				// The ffmpeg copy and the concat list are removed whether or not the merge succeeded.
				try
				{
					if (File.Exists(ffmpegCopyPath))
					{
						File.Delete(ffmpegCopyPath);
					}
					File.Delete(concatListPath);
				}
				catch
				{
				}
			}
			return result;
		}

		// Common.Cffmpeg
		public static bool GetAudio(string FilesPath, string ToFilesPath, long Mp4FileLength)
		{
			int timeout;
			// Uses the same size-to-timeout tiers as Merge.
			if (Mp4FileLength > 214572800L) timeout = 300000;
			else if (Mp4FileLength > 114572800L) timeout = 150000;
			else timeout = 100000;
			string ffmpegCopyPath = "";
			try
			{
				Process process;
				while (true)
				{
					process = new Process();
					ffmpegCopyPath = Path.Combine(PubliConfig.TempDir, "concat" + new Random().NextDouble().ToString() + ".exe");
					File.Copy(PubliConfig.FFMPEGFilePath, ffmpegCopyPath);
					Thread.Sleep(1000);
					process.StartInfo.FileName = ffmpegCopyPath;
					// "-vn" drops the video, and the audio is written as WAV.
					process.StartInfo.Arguments = string.Format(" -i \"{0}\" -f wav -vn \"{1}\" -y", FilesPath, ToFilesPath);
					process.StartInfo.ErrorDialog = false;
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.CreateNoWindow = false;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();
					if (process.WaitForExit(timeout))
					{
						break;
					}
					timeout += 600;
					Cffmpeg.CloseProcess(ffmpegCopyPath.Replace(".exe", ""));
					try
					{
						File.Delete(ffmpegCopyPath);
					}
					catch
					{
					}
				}
				// A non-zero exit code means ffmpeg wrote no audio.
				bool result = process.ExitCode == 0;
				process.Close();
				return result;
			}
			catch
			{
				return false;
			}
			finally
			{
				// As in Merge, the ffmpeg copy is removed whether or not the extraction succeeded.
				try
				{
					File.Delete(ffmpegCopyPath);
				}
				catch
				{
				}
			}
		}

		// Common.Cffmpeg
		private static bool CloseProcess(string FileName)
		{
			try
			{
				// Kills every running process with this name.
				Process[] processes = Process.GetProcessesByName(Path.GetFileName(FileName));
				foreach (Process process in processes)
				{
					process.Kill();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
