/*
 * Window for editing the launcher and patch server URLs in developer mode. Opening it fills the
 * text boxes from Setting.settingInfo, saves them straight back and turns DevelopMode on, so
 * Setting.ini exists from then on. Picking a combo box entry overwrites all six URL boxes with the
 * release or develop preset. Closing saves the boxes and calls the callback with false. The
 * end-developer button deletes the settings file, restores the defaults and turns DevelopMode off.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace pelreNo.MVVM.View
{
    /// <summary>
    /// GMOption.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GMOption : Window
    {
        /// <summary>
        /// Callback supplied by the opener; it is invoked with false when the close button is
        /// released.
        /// </summary>
        private Action<bool> AppCheck;
        public GMOption(Action<bool> appCheck)
        {
            InitializeComponent();
            AppCheck = appCheck;
            OpenSetting();
            btnEndDevelop.Click += (s, o) =>
            {
                if (MessageBox.Show("설정이 초기화 됩니다.\r\n개발자 모드를 종료하시겠습니까?", "알림", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The file must go because Setting.Init treats its mere presence as developer
                    // mode on the next start.
                    if (System.IO.File.Exists(Setting.settingFilePathName))
                        System.IO.File.Delete(Setting.settingFilePathName);
                    Setting.SetDefaultSetting();
                    Setting.DevelopMode = false;
                    Close();
                }
            };
        }
        private void OpenSetting()
        {
            LauncherVersion_text.Content = "런처버전 : " + Setting.version;
            LauncherURL1.Text = Setting.settingInfo.launcherUrl1;
            LauncherURL2.Text = Setting.settingInfo.launcherUrl2;
            PatchURL1.Text = Setting.settingInfo.patchUrl1_jalnodex; 
            PatchURL2.Text = Setting.settingInfo.patchUrl2_jalnodex; 
            PatchURL1_builder.Text = Setting.settingInfo.patchUrl1_builder; 
            PatchURL2_builder.Text = Setting.settingInfo.patchUrl2_builder; 
            SettingComboBox.SelectedIndex = Setting.settingInfo.address;
            // Saving here writes Setting.ini even when nothing was edited. DevelopMode is set
            // afterwards, so its callback already sees the saved settings.
            SaveSetting();
            Setting.DevelopMode = true;
        }

        private void OnDrageTitle(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
            // Marks the mouse event handled so it goes no further once the drag has started.
            e.Handled = true;
        }

        private void OnCloseButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SaveSetting();
            AppCheck?.Invoke(false);
            Close();
        }

        private void SaveSetting()
        {
            // Builds a new SettingInfo from the boxes. Setting.SaveSetting makes it the shared
            // object, runs the check callback and writes it as indented JSON.
            var info = new SettingInfo
            {
                launcherUrl1 = LauncherURL1.Text,
                launcherUrl2 = LauncherURL2.Text,
                patchUrl1_jalnodex = PatchURL1.Text,
                patchUrl2_jalnodex = PatchURL2.Text,
                patchUrl1_builder = PatchURL1_builder.Text,
                patchUrl2_builder = PatchURL2_builder.Text,
                address = SettingComboBox.SelectedIndex,
            };
            Setting.SaveSetting(info);
        }

        private void SettingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 loads the release preset and 1 the develop preset; any other index leaves
            // the boxes as they are.
            switch (SettingComboBox.SelectedIndex)
            {
                case 0:
                    LauncherURL1.Text = "https://cdn.example/Launcher/release/";
                    LauncherURL2.Text = "https://cdn.example/Launcher/release/";
                    PatchURL1.Text = "https://cdn.example/WindowPatch/release/";
                    PatchURL2.Text = "https://cdn.example/WindowPatch/release/";
                    PatchURL1_builder.Text = "https://cdn.example/WindowBuilderPatch/release/";
                    PatchURL2_builder.Text = "https://cdn.example/WindowBuilderPatch/release/";
                    break;
                case 1:
                    LauncherURL1.Text = "https://cdn.example/Launcher/develop/";
                    LauncherURL2.Text = "https://cdn.example/Launcher/develop/";
                    PatchURL1.Text = "https://cdn.example/WindowPatch/develop/";
                    PatchURL2.Text = "https://cdn.example/WindowPatch/develop/";
                    PatchURL1_builder.Text = "https://cdn.example/WindowBuilderPatch/develop/";
                    PatchURL2_builder.Text = "https://cdn.example/WindowBuilderPatch/develop/";
                    break;
            }
        }
    }
}
