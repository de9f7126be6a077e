/*
 * Receives text messages from other processes over a named pipe and hands each one to the main
 * window. A background task loops forever. It creates an inbound message-mode pipe with one
 * instance whose access rule lets everyone read and write, and waits for a client. It reads until
 * the client closes, logs the text and passes it to MainWindow.OnPipeMessage. Then it disposes the
 * pipe and pauses before listening again. SendPipe is the client side, writing one line to the
 * same pipe name.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace pelreNo
{
    public class PipeServer
    {
        private MainWindow mainWindow;

        public PipeServer(MainWindow mainWindow)
        {
            Task.Factory.StartNew(OnPipe);
            this.mainWindow = mainWindow;
        }

        public void OnPipe()
        {
            var toast = new WindowToast();
            PipeSecurity ps = new PipeSecurity();
            PipeAccessRule par = new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow);
            ps.AddAccessRule(par);
            while (true)
            {
                // With one allowed instance, a single client is served per pass of the loop.
                using (var pipeServer = new NamedPipeServerStream("10BD3D38-E61E-470A-9C32-DAA39E16473F", PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 10, 10, ps))
                {
                    try
                    {
                        pipeServer.WaitForConnection();
                        using (StreamReader sr = new StreamReader(pipeServer))
                        {
                            // ReadToEnd returns only once the client closes its end, so each
                            // connection delivers exactly one message.
                            string result = sr.ReadToEnd();
                            ConsoleLog.WriteLine("Receive Web Packet : " + result);
                            mainWindow.OnPipeMessage(result);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure is shown in a message box, and the loop carries on with a
                        // fresh pipe.
                        MessageBox.Show(e.Message);
                    }
                }
                // Waits 3000 ms before the pipe is created again.
                Thread.Sleep(3000);
            }
        }
        private void SendPipe(string msg)
        {
            using (var pipeClient =
        new NamedPipeClientStream(".", "10BD3D38-E61E-470A-9C32-DAA39E16473F",
            PipeDirection.Out))
            {
                // Connect with no timeout waits until the server side of the pipe exists.
                if (!pipeClient.IsConnected)
                    pipeClient.Connect();
                // Pipe 서버의 데이터를 쓰기위한 StreamWriter 생성
                using (var sw = new StreamWriter(pipeClient))
                {
                    sw.WriteLine(msg);
                    sw.Flush();
                }
            }
        }
    }
}
