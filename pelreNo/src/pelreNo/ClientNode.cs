using System.Net.Sockets;

namespace pelreNo
{
    /// <summary>
    /// An app connected to the launcher's socket and the mode it selected, none until it selects one.
    /// </summary>
    public class ClientNode
    {
        public TcpClient Client;
        public Mode? Mode;

        public ClientNode(TcpClient client)
        {
            Client = client;
        }

        public void SetMode(Mode mode)
        {
            Mode = mode;
        }
    }
}
