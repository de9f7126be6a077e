/*
 * Holds launcher-wide configuration in static state: the version, folders under the executable's
 * directory, and a SettingInfo of launcher and patch URLs plus a preset index. Init must run
 * first. It loads Setting.ini as JSON and turns developer mode on when the file exists; otherwise
 * it applies the release defaults. Either way it passes the result to the settings callback. The
 * Set*Path methods copy URL 1 or 2 into the apply fields read by GetApplyPatchUrl,
 * ApplyLauncherUrl and GetNotiPathName, so they must run before those getters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Newtonsoft.Json;

namespace pelreNo
{
    [Serializable]
    public class SettingInfo
    {
        /// <summary>
        /// Preset index shown in the option window's combo box, where 0 is release and 1 is
        /// develop.
        /// </summary>
        public int address;
        public string launcherUrl1;
        public string launcherUrl2;
        public string patchUrl1_jalnodex;
        public string patchUrl2_jalnodex;
        public string patchUrl1_builder;
        public string patchUrl2_builder;
    }
    public static class Setting
    {
        public static bool OnOption = false;
        public static string version;
        public static string launcherDirectory;
        public static string gameDirectory_content;
        public static string gameDirectory_builder;
        public static string settingFilePathName;
        public static SettingInfo settingInfo;

        private static string applyPatchUrl_jalnodex;
        private static string applyPatchUrl_builder;
        private static string applyLauncherUrl;

        public static string ApplyLauncherUrl => applyLauncherUrl;
        /// <summary>
        /// Runs on every DevelopMode assignment, even when the value does not change.
        /// </summary>
        private static Action DevelopCallBack;
        private static Action<SettingInfo> settingCheck;

        private static bool developer = false;
        public static bool DevelopMode
        {
            get
            {
                return developer;
            }
            set
            {
                developer = value;
                DevelopCallBack?.Invoke();
            }
        }
        public static void Init(Action developcallback = null,Action<SettingInfo> settingcheck = null)
        {
            DevelopCallBack = developcallback;
            settingCheck = settingcheck;
            version = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
            launcherDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends with a separator, so appending names yields paths inside the
            // launcher folder.
            gameDirectory_content = AppDomain.CurrentDomain.BaseDirectory+ "renvoza\\";
            gameDirectory_builder = AppDomain.CurrentDomain.BaseDirectory + "builder\\";
            settingFilePathName = AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";
            // The file is written only by saving settings, so its presence alone switches
            // developer mode on.
            if (new FileInfo(settingFilePathName).Exists)
            {
                settingInfo = JsonConvert.DeserializeObject<SettingInfo>(File.ReadAllText(settingFilePathName));
                // This assignment fires DevelopCallBack, which is why both callbacks are stored
                // before anything else.
                DevelopMode = true;
            }
            else
            {
                settingInfo = new SettingInfo();
                SetDefaultSetting();
            }
            settingCheck?.Invoke(settingInfo);
        }

        /// <summary>
        /// Changes the current settingInfo in place without writing the file, so settingInfo must
        /// not be null here.
        /// </summary>
        public static void SetDefaultSetting()
        {
            settingInfo.launcherUrl1 = "https://cdn.example/Launcher/release/";
            settingInfo.launcherUrl2 = "https://cdn.example/Launcher/release/";
            settingInfo.patchUrl1_jalnodex = "https://cdn.example/WindowPatch/release/";
            settingInfo.patchUrl2_jalnodex = "https://cdn.example/WindowPatch/release/";
            settingInfo.patchUrl1_builder = "https://cdn.example/WindowBuilderPatch/release/";
            settingInfo.patchUrl2_builder = "https://cdn.example/WindowBuilderPatch/release/";
            settingInfo.address = 0;
        }

        public static void SaveSetting(SettingInfo info)
        {
            // Keeps the passed object itself as the shared settings, runs the check callback, then
            // overwrites Setting.ini.
            settingInfo = info;
            settingCheck?.Invoke(settingInfo);
            string exportstring = JsonConvert.SerializeObject(settingInfo,Formatting.Indented);
            File.WriteAllText(settingFilePathName, exportstring);
        }
        public static string GetPatchPathName(Mode gameType,int idx)
        {
            // An idx of 0 or less picks URL 1 and anything greater picks URL 2. For example,
            // JalnoDex with idx 1 gives patchUrl2_jalnodex plus Define.contentPatchFileName. Any
            // other mode uses the builder URLs with that same file name.
            if(gameType == Mode.JalnoDex)
            {
                if (idx <= 0)
                    return settingInfo.patchUrl1_jalnodex+Define.contentPatchFileName;
                else
                    return settingInfo.patchUrl2_jalnodex+Define.contentPatchFileName;
            }
            else
            {
                if (idx <= 0)
                    return settingInfo.patchUrl1_builder+Define.contentPatchFileName;
                else
                    return settingInfo.patchUrl2_builder+Define.contentPatchFileName;
            }
        }
        public static string GetLauncherVersionPathName(int idx)
        {
            if (idx <= 0)
                return settingInfo.launcherUrl1+ Define.launcherPatchFileName;
            else
                return settingInfo.launcherUrl2+ Define.launcherPatchFileName;
        }
        public static string GetNotiPathName()
        {
            // Depends on SetLauncherPath; before that call applyLauncherUrl is null, and the
            // result is just the file name.
            return applyLauncherUrl + Define.noticeFileName;
        }
        public static void SetPatchPath(Mode type,int idx)
        {
            // Same idx rule as GetPatchPathName, but it stores the chosen base URL for
            // GetApplyPatchUrl to return later for that mode.
            if (type == Mode.JalnoDex)
            {
                if (idx <= 0)
                    applyPatchUrl_jalnodex = settingInfo.patchUrl1_jalnodex;
                else
                    applyPatchUrl_jalnodex = settingInfo.patchUrl2_jalnodex;
            }
            else
            {
                if (idx <= 0)
                    applyPatchUrl_builder = settingInfo.patchUrl1_builder;
                else
                    applyPatchUrl_builder = settingInfo.patchUrl2_builder;
            }
        }
        public static string GetApplyPatchUrl(Mode type)
        {
            return (type == Mode.JalnoDex) ? applyPatchUrl_jalnodex : applyPatchUrl_builder;
        }
        public static void SetLauncherPath(int idx)
        {
            if (idx <= 0)
                applyLauncherUrl = settingInfo.launcherUrl1;
            else
                applyLauncherUrl = settingInfo.launcherUrl2;
        }
        public static string GetGameDirectory(Mode type)
        {
            // Any mode other than JalnoDex maps to the builder folder.
            return (type == Mode.JalnoDex) ? gameDirectory_content : gameDirectory_builder;
        }
    }
}
