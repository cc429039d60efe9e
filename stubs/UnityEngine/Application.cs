// Stand-in for the Unity engine (UnityEngine): Application, RuntimePlatform, NetworkReachability and SystemLanguage.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>The platforms the game checks for.</summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        Android = 11,
        LinuxPlayer = 13
    }

    /// <summary>How the device reaches the internet.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>The languages a device may be set to.</summary>
    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    /// <summary>The running application.</summary>
    public static class Application
    {
        /// <summary>Receives every Debug.Log* message.</summary>
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal const string k_persistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";
        private const string k_standInFolderName = "GothUnityStandIn";

        /// <summary>Raised for every message logged through Debug.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>The frame rate the game asks for; recorded only (frames run when Engine.RunFrame is called).</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The stand-in is a player, never the editor.</summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The machine's operating system as a player platform.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return RuntimePlatform.OSXPlayer;
                }
                // Any system that is neither Windows nor macOS reads as LinuxPlayer here, Android
                // included. Unity reports the platform the build runs as, and inside the editor it
                // reports an editor platform such as WindowsEditor.
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Offline unless a test's own call sets another answer; Engine.Reset goes back to offline.</summary>
        public static NetworkReachability internetReachability { get; private set; }

        /// <summary>Sets how the device reaches the internet (a test's call, like Input.SetKey).</summary>
        public static void SetInternetReachability(NetworkReachability reachability)
        {
            internetReachability = reachability;
        }

        /// <summary>
        /// Where the game keeps its files: the folder in UNITY_PERSISTENT_DATA_PATH when set, else a
        /// folder of the stand-in's own under the user's local data folder. Created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the company and product names and reads no
                // environment variable. Here those names play no part: the path is the variable's
                // value, or else the same fixed folder for every game.
                string path = Environment.GetEnvironmentVariable(k_persistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(root))
                    {
                        root = Path.GetTempPath();
                    }
                    path = Path.Combine(root, k_standInFolderName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The language of the machine's culture.</summary>
        public static SystemLanguage systemLanguage
        {
            // Unity asks the operating system for the device's language. Here the language comes
            // from the current thread's UI culture, so code that sets CultureInfo.CurrentUICulture
            // changes the answer.
            get { return LanguageOf(CultureInfo.CurrentUICulture); }
        }

        /// <summary>Nothing is opened.</summary>
        public static void OpenURL(string url)
        {
        }

        /// <summary>Sends OnApplicationQuit to the live MonoBehaviours.</summary>
        public static void Quit()
        {
            Engine.SendApplicationQuit();
        }

        internal static void ReportLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
            internetReachability = NetworkReachability.NotReachable;
        }

        private static SystemLanguage LanguageOf(CultureInfo culture)
        {
            if (culture == null || string.IsNullOrEmpty(culture.Name))
            {
                return SystemLanguage.English;
            }
            switch (culture.TwoLetterISOLanguageName)
            {
                case "af": return SystemLanguage.Afrikaans;
                case "ar": return SystemLanguage.Arabic;
                case "eu": return SystemLanguage.Basque;
                case "be": return SystemLanguage.Belarusian;
                case "bg": return SystemLanguage.Bulgarian;
                case "ca": return SystemLanguage.Catalan;
                case "zh":
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                case "cs": return SystemLanguage.Czech;
                case "da": return SystemLanguage.Danish;
                case "nl": return SystemLanguage.Dutch;
                case "en": return SystemLanguage.English;
                case "et": return SystemLanguage.Estonian;
                case "fo": return SystemLanguage.Faroese;
                case "fi": return SystemLanguage.Finnish;
                case "fr": return SystemLanguage.French;
                case "de": return SystemLanguage.German;
                case "el": return SystemLanguage.Greek;
                case "he": return SystemLanguage.Hebrew;
                case "hu": return SystemLanguage.Hungarian;
                case "is": return SystemLanguage.Icelandic;
                case "id": return SystemLanguage.Indonesian;
                case "it": return SystemLanguage.Italian;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "lv": return SystemLanguage.Latvian;
                case "lt": return SystemLanguage.Lithuanian;
                case "nb":
                case "nn":
                case "no": return SystemLanguage.Norwegian;
                case "pl": return SystemLanguage.Polish;
                case "pt": return SystemLanguage.Portuguese;
                case "ro": return SystemLanguage.Romanian;
                case "ru": return SystemLanguage.Russian;
                case "hr":
                case "sr": return SystemLanguage.SerboCroatian;
                case "sk": return SystemLanguage.Slovak;
                case "sl": return SystemLanguage.Slovenian;
                case "es": return SystemLanguage.Spanish;
                case "sv": return SystemLanguage.Swedish;
                case "th": return SystemLanguage.Thai;
                case "tr": return SystemLanguage.Turkish;
                case "uk": return SystemLanguage.Ukrainian;
                case "vi": return SystemLanguage.Vietnamese;
                case "iv": return SystemLanguage.English;
                default: return SystemLanguage.Unknown;
            }
        }
    }
}
