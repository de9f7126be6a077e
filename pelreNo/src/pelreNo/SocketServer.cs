/*
 * Runs a loopback TCP server on port 7778 that exchanges JSON LauncherMsg objects, each framed by
 * a 4-byte length prefix. Start launches an accept loop that adds each client to a shared list and
 * starts a receive loop for it. That loop reassembles frames, shows a toast for Request messages
 * and sends the message back through the toast's callback, and records a client's Mode on
 * SelectMode. SendOrCacheMsg delivers to the first client in a given mode or keeps one pending
 * message, sent when a client later selects that mode. Stop cancels the token, closes every client
 * and stops the listener.
 */
using Newtonsoft.Json;
using ShareDatas;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace pelreNo
{
    /// <summary>
    /// Holds one undelivered message with the mode of the client it is meant for.
    /// </summary>
    public class CacheMessage
    {
        public Mode mode;
        public LauncherMsg msg;
    }
    public class SocketServer
    {
        TcpListener server;
        CancellationTokenSource cts;

        List<ClientNode> clients = new List<ClientNode>();

        /// <summary>
        /// At most one pending message exists; a later SendOrCacheMsg with no matching client
        /// replaces it.
        /// </summary>
        CacheMessage cacheMsg = null;

        WindowToast windowToast = new WindowToast();

        public void Start()
        {
            try
            {
                server = new TcpListener(IPAddress.Loopback, 7778);
                server.Start();

                cts = new CancellationTokenSource();

                // The accept loop is started without awaiting, so Start returns at once; errors in
                // it are logged inside ListeningTask.
                ListeningTask().GetAwaiter();

                clients.Clear();

                ConsoleLog.WriteLine($"Server Port:{7778} - START.");
            }
            catch (Exception e)
            {
                ConsoleLog.WriteLine("Socket error: " + e.Message);
            }
        }

        public void Stop()
        {
            if (server != null)
            {
                // Cancelling ends the receive loops at their next ReadAsync or Delay; server.Stop
                // below is what ends a pending AcceptTcpClientAsync, since that overload takes no
                // token.
                cts.Cancel();
                
                foreach (var client in clients)
                {
                    client.Client.Close();
                    client.Client.Dispose();
                }

                clients.Clear();

                server.Stop();

                // Setting server to null makes a second Stop do nothing and lets Start build a
                // fresh listener.
                server = null;
            }
        }

        private async Task ListeningTask()
        {
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    var client = await server.AcceptTcpClientAsync().ConfigureAwait(false);

                    if (client != null)
                    {
                        ConsoleLog.WriteLine("Connect Client");

                        clients.Add(new ClientNode(client));

                        // Not awaited, so each client gets its own receive loop while this loop
                        // returns to accepting.
                        ReceiveTask(client);
                    }
                    
                }
            }
            catch (OperationCanceledException)
            {
                ConsoleLog.WriteLine("Listening was canceled.");
            }
            catch (Exception e)
            {
                ConsoleLog.WriteLine("Listening error: " + e.Message);
            }
        }

        /// <summary>
        /// Per-client state machine: while msgLength is 0 it fills the 4-byte header, possibly over
        /// several reads; once a length is known it reads the body until msgLength bytes have
        /// arrived, then decodes and handles the message and returns to header mode.
        /// </summary>
        async Task ReceiveTask(TcpClient client)
        {
            byte[] headBuffer = new byte[sizeof(int)];
            byte[] receiveBuffer = new byte[256];

            int headReadLength = 0;
            int msgLength = 0;
            int msgReadLength = 0;

            try
            {
                while (true)
                {
                    // Checked on every pass, so a peer that closed is removed from clients and
                    // disposed even when no data arrives.
                    if (IsConnected(client) == false)
                    {
                        var node = clients.Find((x) => x.Client == client);
                        clients.Remove(node);

                        client.Close();
                        client.Dispose();

                        ConsoleLog.WriteLine("Client Exit");

                        break;
                    }

                    // When nothing is buffered the loop sleeps 10 ms instead of blocking in
                    // ReadAsync, which keeps the disconnect check running.
                    if (client.Available != 0)
                    {
                        if (msgLength == 0)
                        {
                            var length = await client.GetStream().ReadAsync(headBuffer, headReadLength, headBuffer.Length - headReadLength, cts.Token).ConfigureAwait(false);

                            headReadLength += length;

                            if (headReadLength == headBuffer.Length)
                            {
                                headReadLength = 0;
                                // The header uses BitConverter byte order, matching SendMsg. A
                                // length of 0 leaves the loop in header mode, so an empty frame is
                                // skipped; a negative length is treated as the client leaving.
                                msgLength = BitConverter.ToInt32(headBuffer, 0);
                                msgReadLength = 0;

                                if (msgLength < 0)
                                {
                                    msgLength = 0;

                                    clients.RemoveAll((x) => x.Client == client);

                                    client.Close();
                                    client.Dispose();

                                    ConsoleLog.WriteLine("Client Exit");

                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Reads no more than remains of this message, so bytes of the next
                            // frame stay in the stream; Max(...,1) keeps the count positive.
                            var toRead = Math.Min(msgLength - msgReadLength, Math.Max(client.Available, 1));

                            if (receiveBuffer.Length < msgReadLength + toRead)
                            {
                                // Grows by doubling but never past msgLength; e.g. buffer 256,
                                // msgLength 1000, 200 already read and 100 to read gives min(1000,
                                // max(512, 300)) = 512.
                                var newSize = (int)Math.Min((long)msgLength, Math.Max((long)receiveBuffer.Length * 2, (long)msgReadLength + toRead));
                                Array.Resize(ref receiveBuffer, newSize);
                            }

                            var length = await client.GetStream().ReadAsync(receiveBuffer, msgReadLength, toRead, cts.Token).ConfigureAwait(false);

                            msgReadLength += length;

                            if (msgReadLength == msgLength)
                            {
                                var jsonString = Encoding.UTF8.GetString(receiveBuffer, 0, msgLength);

                                ConsoleLog.WriteLine($"[Read] Size - {msgLength}\n{jsonString}");

                                msgLength = 0;

                                var readMsg = JsonConvert.DeserializeObject<LauncherMsg>(jsonString);

                                if (readMsg.Type == LauncherMsgType.Request)
                                {
                                    // content must hold a ':'; without one, messages[1] throws and
                                    // the catch below drops this client. Text after a second ':'
                                    // is ignored.
                                    var messages = readMsg.content.Split(':');

                                    windowToast.PushToast(messages[0], messages[1], () =>
                                    {
                                        // The same message goes back to the requesting client when
                                        // the toast's callback runs.
                                        SendMsg(client, readMsg);
                                    });
                                }
                                else if (readMsg.Type == LauncherMsgType.SelectMode)
                                {
                                    // Any content other than the JalnoDex name selects Builder.
                                    var mode = (readMsg.content == Mode.JalnoDex.ToString() ? Mode.JalnoDex : Mode.Builder);

                                    var node = clients.Find((x) => x.Client == client);

                                    node?.SetMode(mode);

                                    if (node != null)
                                    {
                                        // A pending message for this mode is sent and cleared
                                        // here, so it reaches the first client that selects that
                                        // mode.
                                        if (cacheMsg != null && cacheMsg.mode == mode)
                                        {   //저장된 메시지
                                            SendMsg(client, cacheMsg.msg);
                                            cacheMsg = null;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        await Task.Delay(10, cts.Token).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                // Any read, parse or handling error, and cancellation from Stop, removes and
                // closes this client and ends its loop.
                clients.RemoveAll((x) => x.Client == client);

                client.Close();

                ConsoleLog.WriteLine("Receive error: " + e.Message);
            }
        }

        public bool SendOrCacheMsg(Mode mode, LauncherMsg msg)
        {
            // Picks the first client whose mode matches; other clients in the same mode receive
            // nothing.
            var client = clients.Find((x) => x.Mode == mode);
            if (client != null)
            {
                SendMsg(client.Client, msg);
                // A direct send also discards any older pending message, whatever its mode.
                cacheMsg = null;
                return true;
            }
            else
            {
                cacheMsg = new CacheMessage() { mode = mode, msg = msg };
              
                return false;
            }
        }

        void SendMsg(TcpClient client, LauncherMsg msg)
        {
            try
            {
                var networkStream = client.GetStream();
                // Produces the frame ReceiveTask expects: the 4-byte byte count of the UTF-8 JSON,
                // then the JSON itself.
                string jsonString = JsonConvert.SerializeObject(msg, Formatting.Indented);
                byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonString);

                byte[] headBytes = BitConverter.GetBytes(jsonBytes.Length);

                networkStream.Write(headBytes, 0, sizeof(int));
                networkStream.Write(jsonBytes, 0, jsonBytes.Length);

                ConsoleLog.WriteLine($"[Send] Size - {BitConverter.ToInt32(headBytes, 0)}\n{jsonString}");
            }
            catch (Exception e)
            {
                // Write failures are only logged, so SendOrCacheMsg still returns true when the
                // send failed.
                ConsoleLog.WriteLine(e);
            }
        }

        bool IsConnected(TcpClient client)
        {
            try
            {
                if (client != null && client.Client != null && client.Client.Connected)
                {
                    // Poll with SelectRead is also true when the peer has closed; peeking one byte
                    // tells waiting data (more than 0) from a closed connection (0) without
                    // consuming anything.
                    if (client.Client.Poll(0, SelectMode.SelectRead))
                    {
                        return (client.Client.Receive(new byte[1], SocketFlags.Peek) > 0);
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
