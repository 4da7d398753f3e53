// Stand-in for the engine's Application (paths, platform, quit request, log event) and its enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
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
        Unknown = 42,
        Hungarian = 18
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static LogCallback s_LogMessageReceived;
        private static LogCallback s_LogMessageReceivedThreaded;
        private static bool s_RunInBackground;
        private static ThreadPriority s_BackgroundLoadingPriority = ThreadPriority.BelowNormal;
        internal static bool s_QuitRequested;

        public static event LogCallback logMessageReceived
        {
            add { s_LogMessageReceived += value; }
            remove { s_LogMessageReceived -= value; }
        }

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        private static bool s_InLogCallback;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            if (s_InLogCallback)
            {
                return;
            }
            s_InLogCallback = true;
            try
            {
                LogCallback threaded = s_LogMessageReceivedThreaded;
                if (threaded != null) threaded(condition, stackTrace, type);
                LogCallback handler = s_LogMessageReceived;
                if (handler != null) handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                s_InLogCallback = false;
            }
        }

        internal static void ResetEvents()
        {
            s_LogMessageReceived = EngineHost.KeepStatic(s_LogMessageReceived);
            s_LogMessageReceivedThreaded = EngineHost.KeepStatic(s_LogMessageReceivedThreaded);
            quitting = EngineHost.KeepStatic(quitting);
            wantsToQuit = EngineHost.KeepStatic(wantsToQuit);
            focusChanged = EngineHost.KeepStatic(focusChanged);
            s_QuitRequested = false;
        }

        /// <summary>
        /// These values are fixed in this stub, so it always reports a Windows player in play mode
        /// with English and focus. The engine reports the actual editor state, platform, language
        /// and focus.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static bool isConsolePlatform { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static bool runInBackground
        {
            get { return s_RunInBackground; }
            set { s_RunInBackground = value; }
        }

        public static ThreadPriority backgroundLoadingPriority
        {
            get { return s_BackgroundLoadingPriority; }
            set { s_BackgroundLoadingPriority = value; }
        }

        // <base>/Data; the folder is made so that paths relative to it ("dataPath/../x") resolve.
        public static string dataPath
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Data");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = EngineHost.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        public static string streamingAssetsPath { get { return EngineHost.StreamingAssetsPath.Replace('\\', '/'); } }

        public static void Quit()
        {
            Quit(0);
        }

        /// <summary>
        /// This stub never ends the process, and exitCode is ignored. Once no wantsToQuit handler
        /// refuses, it only sets s_QuitRequested and raises quitting. The engine then shuts the
        /// application down with that exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (s_QuitRequested)
            {
                return;
            }
            Func<bool> ask = wantsToQuit;
            if (ask != null)
            {
                foreach (Func<bool> f in ask.GetInvocationList())
                {
                    if (!f()) return;
                }
            }
            s_QuitRequested = true;
            Action q = quitting;
            if (q != null) q();
        }

    }
}
