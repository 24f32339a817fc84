/*
 * Per-connection record pairing a client socket with its player id and its own 1024-byte data
 * buffer, all held in public fields.
 */
namespace Tag.Server
{
    class SocketPacketServer
    {
        public System.Net.Sockets.Socket currentSocket;
        public int playerID;
        public byte[] dataBuffer = new byte[1024];

        public SocketPacketServer(System.Net.Sockets.Socket socket, int playerID)
        {
            this.currentSocket = socket;
            this.playerID = playerID;
        }
    }
}
