using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;


namespace Tag.Client
{
    // Het client gedeelte van de game

    public class SocketClient
    {
        // Constructor met een socket gerelateerde zaken
        public SocketClient(Tag.Game.GameField gameField)
        {
            this.gameField = gameField;
        }

        // Socket die luistert naar verandering op de server
        private IAsyncResult m_result;
        /// <summary>
        /// Created once in WaitForData and reused for every receive.
        /// </summary>
        public AsyncCallback m_pfnCallBack;
        public Socket m_clientSocket;
        public Tag.Game.GameField gameField;
        /// <summary>
        /// Last decoded chunk; a chunk equal to it is not passed on again.
        /// </summary>
        private string szDataOld = "";
        /// <summary>
        /// The piece after the last ';' of the data so far, which the next receive completes.
        /// </summary>
        private string szRest = "";

        // De aantal bytes die we gebruiken om te ontvangen
        private Byte[] m_dataBuffer = new byte[10];

        private void ButtonCloseClick(object sender, EventArgs e)
        {
            if (m_clientSocket != null)
            {
                m_clientSocket.Close();
                m_clientSocket = null;
            }
        }

        // Verbinding opheffen met de server
        public void ButtonDisconnectClick(object sender, EventArgs e)
        {
            this.DisconnectFromServer();
        }

        // Wacht op de verandering onder andere connectie
        public void WaitForData()
        {
            try
            {
                if (m_pfnCallBack == null)
                {
                    m_pfnCallBack = new AsyncCallback(OnDataReceived);
                }
                // Each call starts exactly one pending receive, and OnDataReceived calls this
                // again, which forms the receive loop. A null socket ends the loop.
                if (m_clientSocket != null)
                {
                    // The packet carries the socket to the callback through AsyncState.
                    SocketPacketClient theSocPktClient = new SocketPacketClient();
                    theSocPktClient.thisSocket = m_clientSocket;
                    m_result = m_clientSocket.BeginReceive(
                      theSocPktClient.dataBuffer, 0, theSocPktClient.dataBuffer.Length, SocketFlags.None,
                      m_pfnCallBack, theSocPktClient);
                }
            }
            catch (SocketException se)
            {
                MessageBox.Show(se.Message);
            }
            catch (NullReferenceException)
            { }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and posts each message to
        /// gameField.ReceivedData on the window's thread.
        /// </summary>
        public void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                // Ontvang data
                SocketPacketClient theSockId = (SocketPacketClient)asyn.AsyncState;
                int iRx = theSockId.thisSocket.EndReceive(asyn);
                if (iRx == 0)
                {
                    // De server heeft de verbinding gesloten
                    gameField.BeginInvoke(new MethodInvoker(DisconnectFromServer));
                    return;
                }
                // One slot more than the bytes received. UTF-8 gives at most one char per byte, so
                // at least the last slot stays '\0' and becomes part of szData.
                char[] chars = new char[iRx + 1];

                Decoder d = Encoding.UTF8.GetDecoder();
                d.GetChars(theSockId.dataBuffer, 0, iRx, chars, 0);
                String szData = new System.String(chars);

                // Bijwerken data
                if (szDataOld != szData)
                {
                    szDataOld = szData;
                    string[] commands = (szRest + szData.TrimEnd('\0')).Split(new char[] { ';' });
                    // A command cut off by the end of the buffer waits for the rest of it.
                    szRest = commands[commands.Length - 1];

                    for (int i = 0; i < commands.Length - 1; i++)
                    {
                        // Skips empty pieces.
                        if (commands[i].Length > 0 && commands[i][0] != 0)
                        {
                            gameField.BeginInvoke(new Action<string>(gameField.ReceivedData), commands[i]);
                        }
                    }

                    szData = "";
                }

                // Wachten tot de volgende data beschikbaar is
                WaitForData();
            }
            catch (ObjectDisposedException)
            {
                // Reached when the socket was closed while a receive was pending, for instance by
                // DisconnectFromServer; the loop stops without a message.
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed");
            }
            catch (SocketException se)
            {
                // The socket is closed and cleared before the message box, so no new receive is
                // started.
                DisconnectFromServer();
                MessageBox.Show(se.Message);
            }
        }

        // Werkt de besturingselementen bij
        private void UpdateControls(bool connected)
        {
            gameField.UpdateControls(connected);
        }

        // Maakt verbind met de server
        public void connectToServer(string IP, string Port)
        {
            // Only empty text is rejected here; other bad input reaches the parsing below.
            if (IP == "" || Port == "")
            {
                MessageBox.Show("IP Address and Port Number are required to connect to the Server");
                return;
            }
            try
            {
                // The controls stay in the disconnected state until the connection succeeds.
                UpdateControls(false);
                m_clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                szRest = "";

                // Converteert een string naar een IP
                IPAddress hostadd = IPAddress.Parse(IP);
                // Port is parsed as UInt16, the range of a port number.
                int iPortNo = System.Convert.ToUInt16(Port);

                // Client wordt aan het IP en poort gekoppeld
                IPEndPoint ipEnd = new IPEndPoint(hostadd, iPortNo);

                // _clientSocket wordt vebonden met de endpoint, zodat wij andere endpoint berichten kunnen sturen of ontvangen
                m_clientSocket.Connect(ipEnd);

                // Connect blocks the calling thread until it succeeds or throws. The receive loop
                // is started before the first update request goes out.
                if (m_clientSocket.Connected)
                {
                    UpdateControls(true);

                    //Wacht op data
                    WaitForData();
                    sendCommand("update");
                }
            }
            catch (SocketException se)
            {
                MessageBox.Show("\nConnection failed, is the server running?\n" + se.Message);
                DisconnectFromServer();
            }
            catch (FormatException fe)
            {
                MessageBox.Show(fe.Message);
                DisconnectFromServer();
            }
            catch (OverflowException oe)
            {
                MessageBox.Show(oe.Message);
                DisconnectFromServer();
            }
        }

        // Stuur een boodschap naar de server
        public void sendCommand(String msg)
        {
            try
            {
                if (m_clientSocket != null)
                {
                    // Each message uses a new stream and writer. WriteLine adds a line break after
                    // the ';', so "coor 10,20" is sent as "coor 10,20;" followed by a newline.
                    NetworkStream networkStream = new NetworkStream(m_clientSocket);
                    System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(networkStream);
                    // Stuurt het bericht afgesloten met ;
                    streamWriter.WriteLine(msg + ";");
                    streamWriter.Flush();
                }
                else
                {
                    MessageBox.Show("Not connected!");
                }
            }
            catch (SocketException se)
            {
                MessageBox.Show(se.Message);
            }
            catch (IOException ioe)
            {
                MessageBox.Show(ioe.Message);
            }
        }

        // Connectie opheffen met de server
        public void DisconnectFromServer()
        {
            // A second call finds the socket null and does nothing, not even a control update.
            if (m_clientSocket != null)
            {
                m_clientSocket.Close();
                m_clientSocket = null;
                UpdateControls(false);
            }
        }

        private string GetIP()
        {
            return "127.0.0.1";
        }
    }
}
