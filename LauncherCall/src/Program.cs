/*
 * Forwards its first command-line argument, URL-unescaped and with one trailing slash removed, to
 * a running process named pelreNo over a named pipe. If no such process runs, it starts the
 * program whose path is in the registry value Launcher and passes the text as one quoted argument.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.RegularExpressions;

namespace LauncherCall
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With no arguments this throws, and the catch only prints the message.
                string value = args[0];
                value = Uri.UnescapeDataString(value);

                // Only one trailing slash is removed, and an empty unescaped string throws here.
                if (value[value.Length - 1] == '/')
                {
                    value = value.Substring(0, value.Length - 1);
                }

                if (Process.GetProcessesByName("pelreNo").Length != 0)
                {
                    SendPipe(value);
                }
                else
                {
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\pelreNo", false);
                    // A missing key or value throws a NullReferenceException, which the catch
                    // below prints.
                    string keyValue = registryKey.GetValue("Launcher").ToString();
                    registryKey.Close();

                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = keyValue,
                        // one quoted argument: its quotes and the backslashes before them or at its end are escaped
                        Arguments = "\"" + Regex.Replace(Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""
                    };
                    Process.Start(psi);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void SendPipe(string msg)
        {
            using (NamedPipeClientStream pipeclient = new NamedPipeClientStream(".", "10BD3D38-E61E-470A-9C32-DAA39E16473F", PipeDirection.Out))
            {
                // Connect waits at most 100 ms and throws a TimeoutException if no pipe server is
                // listening.
                if (!pipeclient.IsConnected)
                    pipeclient.Connect(100);

                using (StreamWriter sw = new StreamWriter(pipeclient))
                {
                    sw.WriteLine(msg);
                    sw.Flush();
                }
            }
        }
    }
}
