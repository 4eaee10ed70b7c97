/*
 * Sets up process-wide state in the constructor, before any window reads it: it loads the settings
 * file from a folder under the user's roaming application data, picks the UI language and builds
 * the font name tables. The language comes from the saved setting first. Failing that, it uses the
 * installer language found through the INSTALLER_GUID app setting, and then the installed OS UI
 * culture. SetLanguage swaps the first merged resource dictionary, which
 * GetCurrentResourceDictionaryString reads, while GetAppResourceString looks up the application
 * resources.
 */
namespace ImageTransAppForWindows
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Globalization;
	using System.Linq;
	using System.Resources;
	using System.Windows;
	using System.Windows.Markup;
	using System.Windows.Media;


	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		public enum AppLanguage
		{
			Japanese = 0,
			English = 1,
			None = 2,
		}

		public static bool AppClosing = false;
		public static AppLanguage Language { get; private set; } = AppLanguage.None;
		public static string[] CommandLineArgs { get; private set; }
		public static string MySettingsFilePath { get; private set; }
		public static MySettings Settings { get; private set; }

		// フォント
		public static Dictionary<string, FontFamily> FontDictionary { get; private set; } = new Dictionary<string, FontFamily>();
		public static List<string> FontNameList { get; private set; } = new List<string>();

		public App()
		{
			AppClosing = false;
			// InitializeComponent must run first, because the folder and file names below come
			// from application resources it loads.
			this.InitializeComponent();

			var mySettingDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + GetAppResourceString("Dalbeza") + "\\" + GetAppResourceString("ConfigFolder");
			MySettingsFilePath = mySettingDir + "\\" + GetAppResourceString("ConfigFile");

			DirectoryUtils.SafeCreateDirectory(mySettingDir);
			// Settings must exist before SetLanguage runs, since it writes Settings.Language.
			Settings = MySettings.Load(MySettingsFilePath, new MySettings());


			AppLanguage language = AppLanguage.None;
			try
			{
				if (!String.IsNullOrWhiteSpace(Settings.Language))
				{
					// The match ignores case; an unknown name throws and is swallowed, leaving
					// None so the next fallback runs, and a saved "None" also falls through.
					language = (AppLanguage)Enum.Parse(typeof(AppLanguage), Settings.Language, true);
				}
			}
			catch (Exception)
			{

			}

			if (language == AppLanguage.None)
			{
				string guidStr = ConfigurationManager.AppSettings["INSTALLER_GUID"];
				if (guidStr != null)
				{
					int retCode = RegistryUtil.GetInstallLanguage(guidStr);
					if (retCode != -1)
					{
						// 言語
						// 1041 日本語
						// 17	日本語(新) 隠しのように出てこない
						if (retCode == 1041 || retCode == 17)
						{
							language = AppLanguage.Japanese;
						}
						else
						{
							language = AppLanguage.English;
						}
					}
				}
			}

			if (language == AppLanguage.None)
			{
				// Culture equality needs exactly ja-JP; any other installed culture selects
				// English.
				CultureInfo ci = new CultureInfo("ja-JP", false);
				CultureInfo installedLang = CultureInfo.InstalledUICulture;
				Console.WriteLine("* Name: {0}", installedLang.Name);

				// Install日本語
				if (installedLang.Equals(ci))
				{
					// 日本語
					language = AppLanguage.Japanese;
				}
				else
				{
					// 英語
					language = AppLanguage.English;
				}
			}

			// Every path above ends in Japanese or English, and Language starts as None, so this
			// first call always loads a dictionary.
			SetLanguage(language);


			// フォント設定
			var systemLang = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
			foreach (var fontFamily in Fonts.SystemFontFamilies)
			{
				// システム言語のフォント名を設定する。無ければフォントソース
				var fontNameId = fontFamily.FamilyNames.FirstOrDefault(o => o.Key == systemLang).Value ?? fontFamily.Source;
				// 同じ表示名のフォントが既にあれば最初のものを使う
				if (FontDictionary.ContainsKey(fontNameId))
				{
					continue;
				}
				FontDictionary.Add(fontNameId, fontFamily);
				// FontNameList keeps the enumeration order of SystemFontFamilies and holds the
				// same keys as FontDictionary.
				FontNameList.Add(fontNameId);
			}
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			if (e.Args.Length > 0)
			{
				// CommandLineArgs stays null when there are no arguments.
				CommandLineArgs = e.Args;
			}
		}

		public static void SetLanguage(AppLanguage lang)
		{
			// Repeating the current language does nothing; otherwise "/Resources/<lang>.xaml", for
			// example English.xaml, replaces slot 0, so App.xaml must declare at least one merged
			// dictionary.
			if (Language != lang)
			{
				Language = lang;
				Settings.Language = Language.ToString();

				var dict = new ResourceDictionary
				{
					Source = new Uri("/Resources/" + lang.ToString() + ".xaml", UriKind.Relative)
				};
				Current.Resources.MergedDictionaries[0] = dict;
			}
		}

		public static string GetCurrentResourceDictionaryString(string key)
		{
			string str = null;
			try
			{
				// Returns null when the key is missing, the value is not a string, or the lookup
				// throws.
				str = Current.Resources.MergedDictionaries[0][key] as string;
			}
			catch (Exception)
			{
				// no-op
			}
			return str;
		}

		public static string GetAppResourceString(string key)
		{
			string str = null;
			try
			{
				// Returns null when the key is missing, the value is not a string, or the lookup
				// throws.
				str = Current.Resources[key] as string;
			}
			catch (Exception)
			{
				// no-op
			}
			return str;
		}
	}
}
