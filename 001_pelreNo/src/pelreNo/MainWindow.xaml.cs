using NetFwTypeLib;
using ShareDatas;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace pelreNo
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string scheme = "pelreNo://";
        private TrayIcon trayIcon;
        private SocketServer socketServer;

        public MainWindow()
        {
            InitializeComponent();
            Setting.Init(() =>
            {
                lbDevelop.Visibility = Setting.DevelopMode ? Visibility.Visible : Visibility.Collapsed;
                if (Setting.DevelopMode)
                    ConsoleLog.OnConsole();
            });
            trayIcon = new TrayIcon(() =>
            {
                Show();
                Activate();
            }, ExitLauncher);
            AddFirewallRule();
            socketServer = new SocketServer();
            socketServer.Start();
            new PipeServer(this);

            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
                OnPipMessage(args[1]);
        }

        /// <summary>
        /// A web call, pelreNo://&lt;mode&gt;/&lt;content&gt;, goes to the app of its mode, or waits
        /// for that app to connect.
        /// </summary>
        public void OnPipMessage(string value)
        {
            Dispatcher.Invoke(() =>
            {
                value = value.Trim();
                var path = value.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? value.Substring(scheme.Length).Split(new[] { '/' }, 2) : null;
                var name = path == null ? null : Enum.GetNames(typeof(Mode)).FirstOrDefault(n => n.Equals(path[0], StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    new URMessageBox("잘못된 요청입니다.", cancel: null).Show();
                    return;
                }
                var mode = (Mode)Enum.Parse(typeof(Mode), name);
                socketServer.SendOrCaheMsg(mode, new LauncherMsg { Type = LauncherMsgType.Request, content = path.Length > 1 ? path[1] : "" });
            });
        }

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
            socketServer.Stop();
            trayIcon.Dispose();
            Application.Current.Shutdown();
        }

        private void OnDrageTitle(object sender, MouseButtonEventArgs e)
        {
            DragMove();
            e.Handled = true;
        }

        private void OnCloseButton(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
