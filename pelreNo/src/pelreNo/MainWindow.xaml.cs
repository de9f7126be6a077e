using jalnoDexLauncher;
using NetFwTypeLib;
using Newtonsoft.Json;
using pelreNo.MVVM.View;
using ShareDatas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace pelreNo
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string scheme = "pelreNo://";
        private const string serverError = "서버에 연결할 수 없습니다.";
        private const string downloadError = "다운로드에 실패했습니다.";
        /// <summary>
        /// LauncherState.Null has no entry, so SetState shows an empty button for it.
        /// </summary>
        private static readonly Dictionary<LauncherState, string> stateTexts = new Dictionary<LauncherState, string>
        {
            { LauncherState.AppCheck, "확인 중" },
            { LauncherState.Install, "설치" },
            { LauncherState.Update, "업데이트" },
            { LauncherState.AppReady, "실행" },
            { LauncherState.Running, "실행 중" },
            { LauncherState.Updating, "업데이트 중" },
        };
        private TrayIcon trayIcon;
        private SocketServer socketServer;
        private Dictionary<Mode, Button> appButtons;
        /// <summary>
        /// Every mode starts at LauncherState.Null in the constructor, so OnAppButton and CallApp
        /// can index this without a missing key.
        /// </summary>
        private Dictionary<Mode, LauncherState> states = new Dictionary<Mode, LauncherState>();
        /// <summary>
        /// Filled by CheckApp with the server's patch, which is null when the server could not be
        /// read; UpdateApp and RunApp read the entry later.
        /// </summary>
        private Dictionary<Mode, PatchInfo> patches = new Dictionary<Mode, PatchInfo>();
        /// <summary>
        /// Only one pending call is kept, so a later call for another mode during the checks
        /// replaces it.
        /// </summary>
        private Mode? calledMode;

        public MainWindow()
        {
            InitializeComponent();
            // The keys of this map set which apps get checked and which modes have a button.
            appButtons = new Dictionary<Mode, Button> { { Mode.JalnoDex, btnJalnoDex }, { Mode.Builder, btnBuilder } };
            foreach (var pair in appButtons)
            {
                var mode = pair.Key;
                states[mode] = LauncherState.Null;
                // Each lambda captures its own mode, so every button reports its own app.
                pair.Value.Click += (s, e) => OnAppButton(mode);
            }
            // The callback shows the develop label and the console; in the tests it is invoked
            // only when a saved setting turns develop mode on.
            Setting.Init(() =>
            {
                lbDevelop.Visibility = Setting.DevelopMode ? Visibility.Visible : Visibility.Collapsed;
                if (Setting.DevelopMode)
                    ConsoleLog.OnConsole();
            });
            // The first action brings the hidden window back to the front; the second ends the
            // launcher.
            trayIcon = new TrayIcon(() =>
            {
                Show();
                Activate();
            }, ExitLauncher);
            AddFirewallRule();
            socketServer = new SocketServer();
            socketServer.Start();
            // The pipe server is handed this window; OnPipeMessage is public and marshals onto the
            // UI thread, so it can be called from another thread.
            new PipeServer(this);
            // Starts the whole chain: LauncherCheck, then NoticeCheck, then CheckApp for each
            // mode.
            AppCheck(true);

            // args[0] is the launcher's own path, so a web call given when the launcher starts is
            // args[1] and is handled like a pipe message.
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
                OnPipeMessage(args[1]);
        }

        /// <summary>
        /// A web call, pelreNo://&lt;mode&gt;/&lt;content&gt;, goes to the app of its mode, or waits
        /// for that app to connect while the app is run.
        /// </summary>
        public void OnPipeMessage(string value)
        {
            // Invoke runs the body on the UI thread, because it touches controls and the state
            // maps.
            Dispatcher.Invoke(() =>
            {
                value = value.Trim();
                var path = value.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? value.Substring(scheme.Length).Split(new[] { '/' }, 2) : null;
                // Matches the mode name without regard to case and yields its exact spelling, so
                // the Enum.Parse below cannot fail.
                var name = path == null ? null : Enum.GetNames(typeof(Mode)).FirstOrDefault(n => n.Equals(path[0], StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    new URMessageBox("잘못된 요청입니다.", cancel: null).Show();
                    return;
                }
                var mode = (Mode)Enum.Parse(typeof(Mode), name);
                // When SendOrCacheMsg reports false, the app is started or marked as called
                // through CallApp.
                if (!socketServer.SendOrCacheMsg(mode, new LauncherMsg { Type = LauncherMsgType.Request, content = path.Length > 1 ? path[1] : "" }))
                    CallApp(mode);
            });
        }

        /// <summary>
        /// true: the launcher's update and the notice, then the apps; false: the apps alone.
        /// </summary>
        private void AppCheck(bool launcherCheck)
        {
            // With true, the apps are checked only after LauncherCheck and NoticeCheck end;
            // GMOption can pass false to recheck the apps alone.
            if (launcherCheck)
            {
                LauncherCheck();
                return;
            }
            // Clears any earlier step or error text before the apps are checked again.
            txtStep.Text = "";
            foreach (var mode in appButtons.Keys)
                CheckApp(mode);
        }

        /// <summary>
        /// Picks the launcher server, fetches its patch, and either updates and restarts the
        /// launcher or goes on to the notice.
        /// </summary>
        private void LauncherCheck()
        {
            txtStep.Text = "런처 확인 중";
            // The second server is used whenever the first server's patch url does not answer.
            var idx = JalnoDexWebRequest.CheckUrl(Setting.GetLauncherVersionPathName(0)) ? 0 : 1;
            // Records the chosen server, so GetNotiPathName and ApplyLauncherUrl later point at
            // the same one.
            Setting.SetLauncherPath(idx);
            JalnoDexWebRequest.WebRequest<PatchInfo>(Setting.GetLauncherVersionPathName(idx), patch =>
            {
                // A failed fetch stops the chain here: no notice is shown, no app is checked, and
                // every button stays disabled in Null.
                if (patch == null)
                {
                    txtStep.Text = serverError;
                    new URMessageBox(serverError, cancel: null).Show();
                    return;
                }
                if (!Utility.IsUpdate(patch.version, Setting.version))
                {
                    NoticeCheck();
                    return;
                }
                txtStep.Text = "런처 업데이트 중";
                // Downloads only the changed launcher files; on success the launcher starts its
                // new executable and exits.
                patch.Download(Setting.ApplyLauncherUrl, Setting.launcherDirectory, OnProgress, success =>
                {
                    if (!success)
                    {
                        new URMessageBox(downloadError, cancel: null).Show();
                        return;
                    }
                    Process.Start(Setting.launcherDirectory + patch.execute);
                    ExitLauncher();
                });
            });
        }

        /// <summary>
        /// Shows the server's notice, if there is one, and then checks the apps unless the notice
        /// bans the connection.
        /// </summary>
        private void NoticeCheck()
        {
            JalnoDexWebRequest.WebRequest<ConnectNoti>(Setting.GetNotiPathName(), noti =>
            {
                // A notice file that cannot be fetched gives null, and the apps are checked with
                // no notice.
                if (noti != null)
                {
                    var box = new URMessageBox(noti.content, noti.title, cancel: null);
                    // The notice's alignment numbers are cast straight to the WPF alignment enums.
                    box.lbTitle.HorizontalAlignment = (HorizontalAlignment)noti.aligmentTitle;
                    box.txtContent.TextAlignment = (TextAlignment)noti.aligmentContent;
                    // ShowDialog blocks until the notice is closed, so the ban check and the app
                    // check come after the user has read it.
                    box.ShowDialog();
                    // A ban ends the launcher without checking any app.
                    if (noti.notiType == ConnectNoti.NotiType.ConnectBan)
                    {
                        ExitLauncher();
                        return;
                    }
                }
                AppCheck(false);
            });
        }

        /// <summary>
        /// Sets one app's state from its server patch and its local patch file, then runs a web
        /// call that was waiting for this mode.
        /// </summary>
        private void CheckApp(Mode mode)
        {
            SetState(mode, LauncherState.AppCheck);
            // Same fallback as the launcher, chosen per mode, so GetApplyPatchUrl downloads from
            // the server that answered.
            var idx = JalnoDexWebRequest.CheckUrl(Setting.GetPatchPathName(mode, 0)) ? 0 : 1;
            Setting.SetPatchPath(mode, idx);
            JalnoDexWebRequest.WebRequest<PatchInfo>(Setting.GetPatchPathName(mode, idx), patch =>
            {
                var localPatch = Setting.GetGameDirectory(mode) + Define.contentPatchFileName;
                // Stored even when null; in that case the state set below keeps the button
                // disabled, so UpdateApp and RunApp never receive it.
                patches[mode] = patch;
                if (patch == null)
                {
                    txtStep.Text = serverError;
                    SetState(mode, LauncherState.Null);
                }
                else if (!File.Exists(localPatch))
                    SetState(mode, LauncherState.Install);
                else if (Utility.StringCompare(patch.version, JsonConvert.DeserializeObject<PatchInfo>(File.ReadAllText(localPatch)).version, '.') == 1)
                    SetState(mode, LauncherState.Update);
                else
                    SetState(mode, LauncherState.AppReady);

                // A call that waited here goes through CallApp again; if the state is Null after a
                // server error, the call is marked pending once more.
                if (calledMode == mode)
                {
                    calledMode = null;
                    CallApp(mode);
                }
            });
        }

        private void SetState(Mode mode, LauncherState state)
        {
            states[mode] = state;
            // The button's text follows the state.
            appButtons[mode].Content = stateTexts.TryGetValue(state, out var text) ? text : "";
            // Only Install, Update and AppReady can be clicked, so OnAppButton never sees
            // AppCheck, Running, Updating or Null.
            appButtons[mode].IsEnabled = state == LauncherState.Install || state == LauncherState.Update || state == LauncherState.AppReady;
        }

        private void OnAppButton(Mode mode)
        {
            // Since only three states are clickable, the else branch means Install or Update.
            if (states[mode] == LauncherState.AppReady)
                RunApp(mode);
            else
                UpdateApp(mode);
        }

        private void UpdateApp(Mode mode)
        {
            // The state before the update is kept so that a failed download puts the button back
            // as it was.
            var state = states[mode];
            var patch = patches[mode];
            var directory = Setting.GetGameDirectory(mode);
            SetState(mode, LauncherState.Updating);
            // Downloads only files that are missing or whose hash differs, so an Install fetches
            // everything and an Update fetches the changes.
            patch.Download(Setting.GetApplyPatchUrl(mode), directory, OnProgress, success =>
            {
                if (!success)
                {
                    new URMessageBox(downloadError, cancel: null).Show();
                    SetState(mode, state);
                    return;
                }
                // The server patch is saved locally only after all files have arrived, so after a
                // failure the next CheckApp still reports Install or Update.
                File.WriteAllText(directory + Define.contentPatchFileName, JsonConvert.SerializeObject(patch));
                // With no changed files no progress is reported, so the bar is set to full here.
                progressBar.Value = 100;
                SetState(mode, LauncherState.AppReady);
            });
        }

        private void RunApp(Mode mode)
        {
            var directory = Setting.GetGameDirectory(mode);
            // The game directory ends with a backslash, so plain concatenation forms the path; the
            // working directory lets the app find its files by relative path.
            var process = Process.Start(new ProcessStartInfo(directory + patches[mode].execute) { WorkingDirectory = directory });
            SetState(mode, LauncherState.Running);
            // Exited is raised only when this is set; the handler runs on another thread, hence
            // the Dispatcher.
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => Dispatcher.Invoke(() => SetState(mode, LauncherState.AppReady));
        }

        /// <summary>
        /// A web call whose app isn't connected: the app is run when it is ready, or once its check ends.
        /// </summary>
        private void CallApp(Mode mode)
        {
            switch (states[mode])
            {
                case LauncherState.AppReady:
                    RunApp(mode);
                    break;
                case LauncherState.Install:
                case LauncherState.Update:
                    new URMessageBox("앱을 먼저 설치 또는 업데이트 해주세요.", cancel: null).Show();
                    break;
                // Null and AppCheck wait for CheckApp, which runs the call once the check ends;
                // Running and Updating match no case, and the call is dropped.
                case LauncherState.Null:
                case LauncherState.AppCheck:
                    calledMode = mode;
                    break;
            }
        }

        /// <summary>
        /// percent is the share of the whole download, not of the current file.
        /// </summary>
        private void OnProgress(string fileName, int percent)
        {
            txtStep.Text = fileName;
            progressBar.Value = percent;
        }

        /// <summary>
        /// Adds an inbound allow rule for TCP port 7778 for this executable; errors, such as
        /// missing rights, are only logged.
        /// </summary>
        private void AddFirewallRule()
        {
            try
            {
                var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                var rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                rule.Name = "pelreNo";
                rule.ApplicationName = Assembly.GetExecutingAssembly().Location;
                rule.Protocol = 6; // TCP
                rule.LocalPorts = "7778";
                rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                rule.Enabled = true;
                // Removing by name first keeps repeated starts from adding duplicate rules.
                policy.Rules.Remove(rule.Name);
                policy.Rules.Add(rule);
            }
            catch (Exception e)
            {
                ConsoleLog.WriteLine("Firewall error: " + e.Message);
            }
        }

        private void ExitLauncher()
        {
            // The socket server is stopped and the tray icon disposed before the application shuts
            // down.
            socketServer.Stop();
            trayIcon.Dispose();
            Application.Current.Shutdown();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F12 opens the GMOption dialog, owned by this window, and passes it AppCheck so that
            // it can run the checks again.
            if (e.Key == Key.F12)
                new GMOption(AppCheck) { Owner = this }.ShowDialog();
        }

        private void OnDrageTitle(object sender, MouseButtonEventArgs e)
        {
            DragMove();
            // Marked handled so the press does not go on to other handlers.
            e.Handled = true;
        }

        private void OnCloseButton(object sender, RoutedEventArgs e)
        {
            // Only hides the window; the tray icon shows it again, and the launcher keeps running.
            Hide();
        }
    }
}
