/*
 * Pairs a socket with a 1024-byte buffer for received data.
 */
using System.Net.Sockets;

namespace Tag
{
class SocketPacketClient
{
    public System.Net.Sockets.Socket thisSocket;
    public byte[] dataBuffer = new byte[1024];
}
}
