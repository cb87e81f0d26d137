/*
 * Checks Language.getMsg against a language file written into a temporary folder. Everything runs
 * in one test because the files load only once per process.
 */
using System.IO;
using Common;
using Xunit;

namespace Common.Tests
{
	[Collection("Common")]
	public class LanguageTests
	{
		// Language loads its files once per process, so every case runs after one setup.
		[Fact]
		public void FileReplacesTableAndFallsBack()
		{
			string dir = Directory.CreateTempSubdirectory("lang").FullName;
			// The file overrides one key, and its "<br />" should come back as "\r\n".
			File.WriteAllText(Path.Combine(dir, "english.json"), "{\"EasyDown_NewTask\":\"New task<br />now\"}");
			PubliConfig.LanguageDir = dir;

			PubliConfig.Language = "english";
			Assert.Equal("New task\r\nnow", Language.getMsg("EasyDown_NewTask"));
			Assert.Equal("Download complete", Language.getMsg("EasyDown_AreadyDown"));
			// An unknown key yields an empty string, not an exception.
			Assert.Equal("", Language.getMsg("NoSuchKey"));

			// A language with no file falls back to the built-in English text.
			PubliConfig.Language = "klingon";
			Assert.Equal("Start a new download task", Language.getMsg("EasyDown_NewTask"));
		}
	}
}
