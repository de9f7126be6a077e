/*
 * Tests Setting's saved file, its develop mode and the url pickers. Setting is static, so the
 * first test deletes its file and resets DevelopMode in finally, leaving later tests on the
 * defaults.
 */
using System.IO;
using Xunit;

namespace pelreNo.Tests
{
    public class SettingTests
    {
        [Fact]
        public void SavedSettingTurnsDevelopModeOnAndComesBack()
        {
            var developCalls = 0;
            try
            {
                // With no saved file, Init loads the defaults, leaves develop mode off and does
                // not invoke the callback.
                Setting.Init(() => developCalls++);
                Assert.False(Setting.DevelopMode);
                Assert.Equal(0, developCalls);
                Assert.Equal("https://cdn.example/Launcher/release/", Setting.settingInfo.launcherUrl1);
                Assert.Equal(0, Setting.settingInfo.address);

                // Saving a setting and calling Init again turns develop mode on, invokes the
                // callback once and loads the saved values.
                Setting.SaveSetting(new SettingInfo { address = 1, launcherUrl1 = "http://127.0.0.1/l1/", launcherUrl2 = "http://127.0.0.1/l2/", patchUrl1_jalnodex = "http://127.0.0.1/j1/", patchUrl2_jalnodex = "http://127.0.0.1/j2/", patchUrl1_builder = "http://127.0.0.1/b1/", patchUrl2_builder = "http://127.0.0.1/b2/" });
                Setting.Init(() => developCalls++);

                Assert.True(Setting.DevelopMode);
                Assert.Equal(1, developCalls);
                Assert.Equal(1, Setting.settingInfo.address);
                Assert.Equal("http://127.0.0.1/l2/", Setting.settingInfo.launcherUrl2);
                Assert.Equal("http://127.0.0.1/b1/", Setting.settingInfo.patchUrl1_builder);
            }
            finally
            {
                File.Delete(Setting.settingFilePathName);
                // DevelopMode is static state and would otherwise leak into other tests.
                Setting.DevelopMode = false;
            }
        }

        [Fact]
        public void UrlPickersFollowIndexAndMode()
        {
            Setting.Init();
            // settingInfo is replaced directly, so these urls hold without a saved file.
            Setting.settingInfo = new SettingInfo { launcherUrl1 = "L1/", launcherUrl2 = "L2/", patchUrl1_jalnodex = "J1/", patchUrl2_jalnodex = "J2/", patchUrl1_builder = "B1/", patchUrl2_builder = "B2/" };

            // Index 0 picks url1 and index 1 picks url2, with the patch file name appended.
            Assert.Equal("J1/Patch.json", Setting.GetPatchPathName(Mode.JalnoDex, 0));
            Assert.Equal("J2/Patch.json", Setting.GetPatchPathName(Mode.JalnoDex, 1));
            Assert.Equal("B1/Patch.json", Setting.GetPatchPathName(Mode.Builder, 0));
            Assert.Equal("B2/Patch.json", Setting.GetPatchPathName(Mode.Builder, 1));
            Assert.Equal("L2/Patch.json", Setting.GetLauncherVersionPathName(1));

            // The index set for each mode decides which server GetApplyPatchUrl returns.
            Setting.SetPatchPath(Mode.JalnoDex, 1);
            Setting.SetPatchPath(Mode.Builder, 0);
            Assert.Equal("J2/", Setting.GetApplyPatchUrl(Mode.JalnoDex));
            Assert.Equal("B1/", Setting.GetApplyPatchUrl(Mode.Builder));

            // The launcher index also decides the notice url and ApplyLauncherUrl.
            Setting.SetLauncherPath(1);
            Assert.Equal("L2/Noti.json", Setting.GetNotiPathName());
            Assert.Equal("L2/", Setting.ApplyLauncherUrl);

            // Game directories end with a backslash, which MainWindow relies on when it
            // concatenates file names.
            Assert.EndsWith("renvoza\\", Setting.GetGameDirectory(Mode.JalnoDex));
            Assert.EndsWith("builder\\", Setting.GetGameDirectory(Mode.Builder));
            // None of these calls writes the settings file.
            Assert.False(File.Exists(Setting.settingFilePathName));
        }
    }
}
