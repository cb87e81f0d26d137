using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Common
{
	public static class Cffmpeg
	{
		// Common.Cffmpeg
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Merge(string Files, string ToFilesPath, long FileLength)
		{
			// ffmpeg runs from a randomly named copy. This lets CloseProcess kill only this
			// instance by its process name.
			string text = "";
			string tempFileObj = "";
			bool result;
			try
			{
				// The wait limit in milliseconds grows with the input size: 100 s, 150 s or 300 s.
				int num = 60000;
				if (FileLength > 214572800L) num = 300000;
				else if (FileLength > 114572800L) num = 150000;
				else num = 100000;
				Process process;
				bool flag;
				// There is no retry limit. A run that keeps timing out is killed and started
				// again, each time with 600 ms more to wait.
				while (true)
				{
					text = Path.Combine(PubliConfig.TempDir, new Random().NextDouble().ToString() + ".exe");
					tempFileObj = Path.Combine(PubliConfig.TempDir, new Random().NextDouble().ToString());
					if (!new FileInfo(tempFileObj).Directory.Exists)
					{
						Directory.CreateDirectory(new FileInfo(tempFileObj).DirectoryName);
					}
					File.WriteAllText(tempFileObj, Files);
					process = new Process();
					File.Copy(PubliConfig.FFMPEGFilePath, text);
					Thread.Sleep(1000);
					process.StartInfo.FileName = text;
					process.StartInfo.ErrorDialog = false;
					// The concat demuxer reads the list written to tempFileObj. "-safe 0" allows
					// absolute paths in that list.
					process.StartInfo.Arguments = string.Format(" -f concat -safe 0 -y -i \"{0}\" -v quiet -c copy -strict experimental -f mp4 -copy_unknown -y \"{1}\"", tempFileObj, ToFilesPath);
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.CreateNoWindow = false;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();
					if (process.WaitForExit(num))
					{
						break;
					}
					num += 600;
					// The process name is the copy's file name without ".exe".
					Cffmpeg.CloseProcess(text.Replace(".exe", ""));
					// The killed run's copy and list are removed before the next pass.
					try
					{
						File.Delete(text);
						File.Delete(tempFileObj);
					}
					catch
					{
					}
				}
				// A non-zero exit code means ffmpeg wrote no merged file.
				flag = process.ExitCode == 0;
				process.Close();
				result = flag;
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
					if (File.Exists(text))
					{
						File.Delete(text);
					}
					File.Delete(tempFileObj);
				}
				catch
				{
				}
			}
			return result;
		}

		// Common.Cffmpeg
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool GetAudio(string FilesPath, string ToFilesPath, long Mp4FileLength)
		{
			int num = 0;
			// Uses the same size-to-timeout tiers as Merge.
			if (Mp4FileLength > 214572800L) num = 300000;
			else if (Mp4FileLength > 114572800L) num = 150000;
			else num = 100000;
			string text = "";
			try
			{
				Process process;
				while (true)
				{
					process = new Process();
					text = Path.Combine(PubliConfig.TempDir, "concat" + new Random().NextDouble().ToString() + ".exe");
					File.Copy(PubliConfig.FFMPEGFilePath, text);
					Thread.Sleep(1000);
					process.StartInfo.FileName = text;
					// "-vn" drops the video, and the audio is written as WAV.
					process.StartInfo.Arguments = string.Format(" -i \"{0}\" -f wav -vn \"{1}\" -y", FilesPath, ToFilesPath);
					process.StartInfo.ErrorDialog = false;
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.CreateNoWindow = false;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();
					if (process.WaitForExit(num))
					{
						break;
					}
					num += 600;
					Cffmpeg.CloseProcess(text.Replace(".exe", ""));
					try
					{
						File.Delete(text);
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
					File.Delete(text);
				}
				catch
				{
				}
			}
		}

		// Common.Cffmpeg
		[MethodImpl(MethodImplOptions.NoInlining)]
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
