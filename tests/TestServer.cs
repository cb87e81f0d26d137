/*
 * Tests create one server per case with a using block, which shuts it down at the end. Requests
 * counts every request received, even one that gets an error status.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Tests
{
	// An HTTP server on 127.0.0.1 for the tests. It serves one body at any path, with the given
	// status, and answers a Range request with 206 and that slice unless told to ignore Range.
	public sealed class TestServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public int Requests;

		public string Url;

		public TestServer(byte[] body, bool honourRange = true, int status = 200)
		{
			// Binding to port 0 lets the OS pick a free port, and stopping the probe frees it for
			// HttpListener to take.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = string.Format("http://127.0.0.1:{0}/media.mp4", port);
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Task.Run(() => Serve(body, honourRange, status));
		}

		private void Serve(byte[] body, bool honourRange, int status)
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					// Once Dispose closes the listener, GetContext throws, and returning here ends
					// the serving loop.
					context = listener.GetContext();
				}
				catch
				{
					return;
				}
				// Interlocked is used because the test thread reads Requests while this loop runs
				// on a pool thread.
				Interlocked.Increment(ref Requests);
				byte[] data = body;
				string range = context.Request.Headers["Range"];
				context.Response.StatusCode = status;
				if (status == 200 && honourRange && range != null)
				{
					// For "bytes=0-999" on a 5000-byte body, this sends bytes 0–999 with
					// "Content-Range: bytes 0-999/5000". An end past the body is clamped to its
					// last byte.
					string[] ends = range.Substring("bytes=".Length).Split('-');
					int start = int.Parse(ends[0]);
					int end = Math.Min(int.Parse(ends[1]), body.Length - 1);
					data = body[start..(end + 1)];
					context.Response.StatusCode = 206;
					context.Response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, body.Length));
				}
				// Write errors are ignored so a client that hangs up early does not stop the loop.
				try
				{
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
					context.Response.Close();
				}
				catch
				{
				}
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
