/*
 * Downloads files by running curl as a separate process and logs progress through NewC.SetLog
 * under the _av, _p and _type values. The range overload fetches one inclusive byte range into
 * FilePath and checks the file length after each curl run. On a wrong length it falls back to a
 * direct HTTP range request in DownloadRange and, once allowed, can copy in a same-sized sibling
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Common
{
	public static class Curl
	{
		private static string curlPath;

		// Common.Curl
		public static void DownFile(string Url, string FilePath, bool Gzip = false)
		{
			// Runs curl once and blocks until it exits; --compressed is added only when Gzip is
			// true.
			Process process = new Process();
			process.StartInfo.FileName = Curl.curlPath;
			process.StartInfo.Arguments = string.Format(" --connect-timeout 300 {0} -o\"{1}\" {2}", Gzip ? "--compressed" : "", FilePath, QuoteArgument(Url));
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			process.Start();
			process.WaitForExit();
		}

		// Common.Curl
		public static bool DownFile(string Url, string FilePath, long[] Range, int _av, double _p, int _type, string newCurlPath = "")
		{
			string referer = "http://www.libvio.me/";
			if (Url.Contains("bilivideo.com")) referer = "http://www.bilibili.com/";
			int limitRate;
			if (PubliConfig.speedMode)
			{
				// Bandwidth share in KB/s for one process. For example, maxSpeed 2 and 3 threads
				// give 2048/4 = 512; the other branch also multiplies threads by NowTask, so
				// NowTask 2 gives 2048/7 = 292.
				limitRate = (int)((double)(PubliConfig.maxSpeed * 1024f) / (PubliConfig.MaxDownThreadNum + 1));
			}
			else
			{
				limitRate = (int)((double)(PubliConfig.maxSpeed * 1024f) / (PubliConfig.MaxDownThreadNum * PubliConfig.NowTask + 1));
			}
			int attempt = 0;
			// DLength times 30 seconds in milliseconds, so DLength 2 gives 60000.
			int timeout = (int)PubliConfig.DLength * 30 * 1000;
			LogMsg(string.Format("Start downloading, {0} seconds left to consider it a failure", timeout / 1000), _av, _p, _type);
			// Each pass that doesn't return raises attempt by one, or by two when curl also timed
			// out, so there are at most 101 passes.
			while (attempt <= 100)
			{
				try
				{
					FileInfo fileInfo = new FileInfo(FilePath);
					// curl's -r range is inclusive, so Range {0, 1023} needs a 1024-byte file.
					if (fileInfo.Exists && fileInfo.Length - 1 == Range[1] - Range[0])
					{
						LogMsg("File already exists,", _av, _p, _type);
						return true;
					}
					Process process = new Process();
					// newCurlPath is used only if that file exists.
					process.StartInfo.FileName = File.Exists(newCurlPath) ? newCurlPath : Curl.curlPath;
					// limitRate fills the connect timeout and speed time in seconds as well as the
					// KB/s rate cap.
					process.StartInfo.Arguments = string.Format(" --max-time 28800 --connect-timeout {0} --speed-time {0} --limit-rate {0}K --speed-limit 5 -e {1} -f --retry 5 -o \"{2}\" -r {3}-{4} --url {5}", limitRate, referer, FilePath, Range[0], Range[1], QuoteArgument(Url));
					process.StartInfo.CreateNoWindow = false;
					process.StartInfo.UseShellExecute = true;
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					process.Start();
					LogMsg(string.Format("Command:curl.exe {0}", process.StartInfo.Arguments), _av, _p, _type);
					// A timeout only counts an attempt; the process is killed below either way and
					// the file is still checked.
					if (!process.WaitForExit(timeout))
					{
						LogMsg(string.Format("Attempt {0}: Chunk download timeout", attempt + 1), _av, _p, _type);
						attempt++;
					}
					try
					{
						// Kill throws once the process has already exited, and the empty catch
						// absorbs that.
						process.Kill();
					}
					catch
					{
					}
					process.Close();
					fileInfo = new FileInfo(FilePath);
					if (!fileInfo.Exists || fileInfo.Length - 1 != Range[1] - Range[0])
					{
						// Falls back to a direct HTTP range request before counting another
						// attempt, also when curl left no file.
						Curl.DownloadRange(Url, Range, FilePath, timeout, _av, _p, _type);
						fileInfo = new FileInfo(FilePath);
						if (!fileInfo.Exists || fileInfo.Length - 1 != Range[1] - Range[0])
						{
							// After three failed attempts, and only with ForcedEnabled, a file in
							// the same folder whose name starts with "_av_p_type" and whose length
							// is end-start+1 replaces this chunk.
							if (attempt >= 3 && PubliConfig.ForcedEnabled)
							{
								// The match needs the "{_av}_{_p}_{_type}" name prefix and the
								// same inclusive length as this chunk.
								foreach (FileInfo sibling in new FileInfo(FilePath).Directory.GetFiles())
								{
									if (sibling.Name.StartsWith(string.Format("{0}_{1}_{2}", _av, _p, _type)) && sibling.Length - 1 == Range[1] - Range[0])
									{
										try
										{
											// Deleting first lets CopyTo, which doesn't overwrite,
											// create FilePath.
											fileInfo.Delete();
											sibling.CopyTo(FilePath);
										}
										catch
										{
											throw new Exception("通过其它视频资源进行替换失败，无法打开文件");
										}
									}
								}
							}
							// A sibling copy still counts this pass as failed; the next pass finds
							// the right-sized file at the top and returns true.
							LogMsg(string.Format("The second attempt {0}: chunk download is null, begin a new attempt ", attempt + 1), _av, _p, _type);
							attempt++;
						}
						else
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					LogMsg(string.Format("The attempt was {0} : Error {1} ", ex.ToString(), attempt + 1), _av, _p, _type);
					attempt++;
				}
			}
			LogMsg(string.Format("The chunk download has been repeated over and over, and {0} failed ", FilePath), _av, _p, _type);
			return false;
		}

		// Common.Curl
		private static void DownloadRange(string Url, long[] Range, string FilePath, int Timeout, int _av, double _p, int _type)
		{
			try
			{
				// Any error is only logged, so the caller judges success by the file length alone.
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
				httpWebRequest.Method = "Get";
				httpWebRequest.Referer = "http://www.libvio.me/";
				httpWebRequest.Accept = "application/json, text/plain, */*";
				httpWebRequest.ReadWriteTimeout = Timeout;
				httpWebRequest.Headers.Set("Accept-Encoding", "*");
				httpWebRequest.UserAgent = " Mozilla/5.0 (iPhone ; CPU iPhone OS 9_1 like Mac OS X)   AppleWebKit/601.1.46 (KHTML, like Gecko) Version/9.0 Mobile/13B143 Safari/601.1 ";
				httpWebRequest.CookieContainer = new CookieContainer();
				// Sends an inclusive bytes=start-end header, matching the length check in the
				// caller.
				httpWebRequest.AddRange(Range[0], Range[1]);
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					using (Stream responseStream = httpWebResponse.GetResponseStream())
					{
						int bufferSize = 1024;
						byte[] buffer = new byte[bufferSize];
						// The first read happens before FileMode.Create truncates FilePath, so a
						// failed request or first read leaves the earlier file untouched.
						int bytesRead = responseStream.Read(buffer, 0, bufferSize);
						using (FileStream fileStream = new FileStream(FilePath, FileMode.Create))
						{
							while (bytesRead > 0)
							{
								fileStream.Write(buffer, 0, bytesRead);
								bytesRead = responseStream.Read(buffer, 0, bufferSize);
							}
						}
					}
					httpWebRequest.Abort();
				}
			}
			catch (Exception ex)
			{
				Curl.LogMsg(string.Format("Securing the new attempt {0} ", ex.ToString()), _av, _p, _type);
			}
		}

		// Common.Curl
		private static string QuoteArgument(string value)
		{
			// Quoting keeps the URL as one curl argument, with embedded quotes turned into %22;
			// null becomes "".
			return "\"" + (value ?? "").Replace("\"", "%22") + "\"";
		}

		// Common.Curl
		private static void LogMsg(string Msg, int _av, double _p, int _type)
		{
			NewC.SetLog(_av, _p, _type, Msg);
		}

		// Common.Curl
		static Curl()
		{
			// The path is read from PubliConfig once, when Curl is first used.
			Curl.curlPath = PubliConfig.CurlPath;
		}
	}
}
