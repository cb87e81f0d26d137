/*
 * Exercises Curl.DownFile against a local TestServer: a whole-file download, a byte-range chunk, a
 * chunk already complete on disk, a server error and the forced replacement of a chunk. The chunk
 * overload returns a success flag and takes an inclusive byte range, so {0, 999} means 1000 bytes.
 */
using System;
using System.IO;
using Common;
using Xunit;

namespace Common.Tests
{
	[Collection("Common")]
	public class CurlTests
	{
		/// <summary>
		/// The fixed seed makes the body the same bytes on every run.
		/// </summary>
		private static readonly byte[] Body = MakeBody(5000);

		private static byte[] MakeBody(int length)
		{
			byte[] body = new byte[length];
			new Random(7).NextBytes(body);
			return body;
		}

		private static string NewDir()
		{
			return Directory.CreateTempSubdirectory("curl").FullName;
		}

		[Fact]
		public void DownFileWritesWholeBody()
		{
			using TestServer server = new TestServer(Body);
			string path = Path.Combine(NewDir(), "whole.mp4");
			Curl.DownFile(server.Url, path);
			Assert.Equal(Body, File.ReadAllBytes(path));
		}

		[Fact]
		public void ChunkDownloadWritesItsRange()
		{
			using TestServer server = new TestServer(Body);
			string path = Path.Combine(NewDir(), "7_1_2_0.part");
			Assert.True(Curl.DownFile(server.Url, path, new long[] { 0, 999 }, 7, 1, 2));
			Assert.Equal(Body[0..1000], File.ReadAllBytes(path));
		}

		[Fact]
		public void CompleteChunkOnDiskIsKeptWithoutRequest()
		{
			using TestServer server = new TestServer(Body);
			// The file already holds the full 1000 bytes of range 1000–1999, so DownFile must
			// succeed while the server counts zero requests.
			string path = Path.Combine(NewDir(), "7_1_2_1000.part");
			File.WriteAllBytes(path, Body[1000..2000]);
			Assert.True(Curl.DownFile(server.Url, path, new long[] { 1000, 1999 }, 7, 1, 2));
			Assert.Equal(0, server.Requests);
		}

		[Fact]
		public void ChunkOfMissingFileFails()
		{
			using TestServer server = new TestServer(Body, status: 404);
			string path = Path.Combine(NewDir(), "7_1_2_0.part");
			Assert.False(Curl.DownFile(server.Url, path, new long[] { 0, 999 }, 7, 1, 2));
		}

		[Fact]
		public void ForcedReplacementTakesCompleteSibling()
		{
			using TestServer server = new TestServer(Body, honourRange: false);
			string dir = NewDir();
			byte[] sibling = MakeBody(1000);
			File.WriteAllBytes(Path.Combine(dir, "7_1_2_1000.part"), sibling);
			string path = Path.Combine(dir, "chunk0.part");
			PubliConfig.ForcedEnabled = true;
			try
			{
				Assert.True(Curl.DownFile(server.Url, path, new long[] { 0, 999 }, 7, 1, 2));
			}
			finally
			{
				// Resets the static flag even when the assert fails, so later tests in the
				// collection do not inherit it.
				PubliConfig.ForcedEnabled = false;
			}
			Assert.Equal(sibling, File.ReadAllBytes(path));
		}
	}
}
