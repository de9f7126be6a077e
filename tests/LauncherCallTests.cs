using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

namespace pelreNo.Tests
{
    /// <summary>
    /// LauncherCall.exe as a web link starts it, under mono.
    /// </summary>
    public class LauncherCallTests : IDisposable
    {
        private const string pipeName = "10BD3D38-E61E-470A-9C32-DAA39E16473F";
        private const string classKey = "SOFTWARE\\Classes\\pelreNo";
        private readonly string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LauncherCallTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Waits up to 20 seconds for LauncherCall to exit and fails the test if it has not; the
        /// output is redirected so the tests can read it.
        /// </summary>
        private static Process RunLauncherCall(string value)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LauncherCall.exe");
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{value}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.True(process.WaitForExit(20000));
            return process;
        }

        [Fact]
        public void RunningLauncherGetsValueByPipe()
        {
            // A copy of sleep named pelreNo stands in as the running launcher for 30 seconds.
            var fakeLauncher = Path.Combine(directory, "pelreNo");
            File.Copy("/bin/sleep", fakeLauncher);
            var launcher = Process.Start(fakeLauncher, "30");
            try
            {
                // The server uses the same pipe name that LauncherCall connects to.
                using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    var connected = server.WaitForConnectionAsync();
                    var call = RunLauncherCall("pelreNo://JalnoDex/hello%20world/");
                    Assert.True(connected.Wait(5000));
                    // The value arrives percent-decoded and without its trailing slash.
                    Assert.Equal("pelreNo://JalnoDex/hello world", new StreamReader(server).ReadLine());
                    Assert.Equal(0, call.ExitCode);
                }
            }
            finally
            {
                launcher.Kill();
                launcher.WaitForExit();
            }
        }

        [Fact]
        public void RegisteredLauncherStartsWithValue()
        {
            var script = Path.Combine(directory, "launcher.sh");
            var output = script + ".out";
            // The script writes its first argument to a file, so the test can see what the
            // registered launcher was started with.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > \"" + output + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey(classKey))
                key.SetValue("Launcher", script);
            try
            {
                RunLauncherCall("pelreNo://Builder/open%3Abook%20%22a%20b%22/");
                // Polls for up to 10 seconds (100 × 100 ms) for the output file, then waits 200 ms
                // more so the echo has finished writing.
                for (var i = 0; i < 100 && !File.Exists(output); i++)
                    Thread.Sleep(100);
                Thread.Sleep(200);
                // Decoding yields a colon, a space and quotes, and all of them reach the launcher
                // as one argument.
                Assert.Equal("pelreNo://Builder/open:book \"a b\"", File.ReadAllText(output).Trim());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(classKey, false);
            }
        }

        [Fact]
        public void NoRegisteredLauncherPrintsErrorAndExitsZero()
        {
            // The key is removed first; false keeps this from throwing when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(classKey, false);
            var call = RunLauncherCall("pelreNo://JalnoDex/hello/");
            Assert.Equal(0, call.ExitCode);
            Assert.NotEmpty(call.StandardOutput.ReadToEnd().Trim());
        }
    }
}
