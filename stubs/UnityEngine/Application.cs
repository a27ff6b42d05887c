// Stand-in for UnityEngine.Application (Unity engine): data folders, Quit with wantsToQuit, frame-rate and language settings.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static event Func<bool> wantsToQuit;

        // A real folder: UNITY_PERSISTENT_DATA_PATH when set, else the user's local application data.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : path;
            }
        }

        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed value here; Unity returns the version set in the project's Player Settings.
        /// </summary>
        public static string version => "1.0";

        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "zh" => SystemLanguage.ChineseSimplified, "en" => SystemLanguage.English, "fr" => SystemLanguage.French,
            "de" => SystemLanguage.German, "hu" => SystemLanguage.Hungarian, "it" => SystemLanguage.Italian,
            "ja" => SystemLanguage.Japanese, "ko" => SystemLanguage.Korean, "pl" => SystemLanguage.Polish,
            "pt" => SystemLanguage.Portuguese, "ru" => SystemLanguage.Russian, "es" => SystemLanguage.Spanish,
            "tr" => SystemLanguage.Turkish, "uk" => SystemLanguage.Ukrainian, _ => SystemLanguage.Unknown,
        };

        /// <summary>
        /// An empty body: nothing is opened, where Unity hands the URL to the system.
        /// </summary>
        public static void OpenURL(string url) { }

        // Every wantsToQuit handler is asked; if all allow it, the frame loop stops (PlayerLoopRunner.QuitRequested).
        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return;
            PlayerLoopRunner.QuitRequested = true;
        }
    }
}
