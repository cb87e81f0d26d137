/*
 * Returns interface messages by key for the language in PubliConfig.Language. The built-in English
 * text is registered under both "zh-cn" and "english". On the first lookup, each .json file in
 * LanguageDir replaces or adds the table named after the file. "zh-cn" is the fallback for unknown
 * languages and missing keys, and "<br />" in any message becomes CRLF.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
	public static class Language
	{
		private static Dictionary<string, string> defaultMessages;

		private static Dictionary<string, Dictionary<string, string>> languages;

		private static bool needLoad;

		// Common.Language
		public static string getMsg(string Key)
		{
			string result;
			// Any failure, such as a key missing from the zh-cn table as well, yields an empty
			// string.
			try
			{
				if (needLoad)
				{
					LoadLanguageFiles();
				}
				// An unknown language falls back to zh-cn completely, while a known language that
				// lacks the key falls back only for that key.
				if (!languages.ContainsKey(PubliConfig.Language))
				{
					result = languages["zh-cn"][Key].Replace("<br />", "\r\n");
				}
				else if (languages[PubliConfig.Language].ContainsKey(Key))
				{
					result = languages[PubliConfig.Language][Key].Replace("<br />", "\r\n");
				}
				else
				{
					result = languages["zh-cn"][Key].Replace("<br />", "\r\n");
				}
			}
			catch
			{
				result = "";
			}
			return result;
		}

		// Common.Language
		private static void LoadLanguageFiles()
		{
			// Cleared first, so loading runs at most once even if it throws partway and the
			// exception reaches getMsg.
			needLoad = false;
			DirectoryInfo directoryInfo = new DirectoryInfo(PubliConfig.LanguageDir);
			// A missing directory is created and seeded with the zh-cn table as langs.json. No
			// files are read on this pass, so the built-in tables stay in use until the next run.
			if (!directoryInfo.Exists)
			{
				directoryInfo.Create();
				File.WriteAllText(Path.Combine(PubliConfig.LanguageDir, "langs.json"), JsonToDictionary.ObjectToJSON(languages["zh-cn"]), Encoding.UTF8);
			}
			else
			{
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					if (fileInfo.Extension.ToLower() == ".json")
					{
						// A file that fails to read or parse is skipped, and the remaining files
						// still load.
						try
						{
							// The lower-cased name without its extension becomes the key, so
							// English.json loads as "english" and replaces the built-in table.
							string languageName = fileInfo.Name.Replace(fileInfo.Extension, "").ToLower();
							string json = File.ReadAllText(fileInfo.FullName);
							if (languages.ContainsKey(languageName))
							{
								// Assigning a new dictionary leaves the shared defaultMessages
								// object unchanged, so replacing zh-cn does not alter english;
								// replacing zh-cn also changes getMsg's fallback.
								languages[languageName] = JsonToDictionary.JSONToObject<Dictionary<string, string>>(json);
							}
							else
							{
								languages.Add(languageName, JsonToDictionary.JSONToObject<Dictionary<string, string>>(json));
							}
						}
						catch
						{
						}
					}
				}
			}
		}

		// Common.Language
		static Language()
		{
			defaultMessages = new Dictionary<string, string>
			{
				{
					"EasyDown_InitNameNoNull",
					"File name cannot be empty"
				},
				{
					"EasyDown_NotNumberZYS",
					"File name cannot contain ^*| \\ /: <>? or"
				},
				{
					"EasyDown_NoWork",
					"Nothing to do"
				},
				{
					"EasyDown_UrlNoRight",
					"The download link format is wrong"
				},
				{
					"EasyDown_NoCookie",
					"Cookie format incorrect"
				},
				{
					"EasyDown_NoYXWeb",
					"This connection is invalid, please re-enter"
				},
				{
					"EasyDown_NotClearData",
					"The desired file already exists, and contains different data"
				},
				{
					"EasyDown_TaskNotFind",
					"The task to be started cannot be found, please try to repair the task"
				},
				{
					"EasyDown_DownPathRight",
					"The specified download path is wrong or does not exist"
				},
				{
					"EasyDown_FileLengthNFind",
					"Could not get file length from server"
				},
				{
					"EasyDown_FileAlready",
					"The requested file already exists"
				},
				{
					"EasyDown_NewTask",
					"Start a new download task"
				},
				{
					"EasyDown_ContinueTask",
					"Continue to download tasks"
				},
				{
					"EasyDown_AutoDelWait",
					"Preparing to automatically delete completed download tasks"
				},
				{
					"EasyDown_AreadyDel",
					"(This task is completed and has been deleted)"
				},
				{
					"EasyDown_AreadyDown",
					"Download complete"
				},
				{
					"EasyDown_DealSpace",
					"Post-processing task，Please wait ..."
				},
				{
					"EasyDown_AllReDown",
					"Download block exception， {0} Will be re-downloaded"
				},
				{
					"EasyDown_ReStart0",
					"Some download tasks are abnormal， {0} Will start in {1} second"
				},
				{
					"EasyDown_ReStart1",
					"Download task completed"
				},
				{
					"EasyDown_NewCodeDown",
					"Parsing Source information……"
				},
				{
					"EasyDown_DefaultName",
					"According to Default File Name"
				},
				{
					"EasyDown_DefaultName1",
					"default file name"
				},
				{
					"EasyDown_DQFile",
					"Continue"
				},
				{
					"EasyDown_PreparCut",
					"Preparing to process resources with format: {0}. Please wait..."
				},
				{
					"EasyDown_BProcess",
					"Processing at background, Status:{0}，Speed bottoming not supported, please run when you don't need computer. Reopening the software will check current process status."
				},
				{
					"EasyDown_BProcess1",
					"Resource process"
				},
				{
					"EasyDown_FormatCut",
					"{0} task processing completed"
				},
				{
					"EasyDown_FormatCut1",
					"HSL Transformation completed"
				},
				{
					"EasyDown_M3u8EXTM3U",
					"EXTM3U header not detected."
				},
				{
					"EasyDown_PreMerge",
					"Preparing to merger resources，Please wait ... "
				},
				{
					"EasyDown_M3u8MergerSource",
					"Preparation integration /usr/local/bin/M3u8Merge.exe Resource"
				}
			};
			// Both keys hold the same defaultMessages instance until a file replaces one of them.
			languages = new Dictionary<string, Dictionary<string, string>>
			{
				{
					"zh-cn",
					defaultMessages
				},
				{
					"english",
					defaultMessages
				}
			};
			// Defers reading LanguageDir until the first getMsg call.
			needLoad = true;
		}
	}
}
