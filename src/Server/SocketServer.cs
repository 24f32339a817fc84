/*
 * Runs a TCP game server inside a window. It listens on the port typed into the form, accepts
 * players and relays their messages. Accept and receive callbacks run off the window thread and
 * hand each command to parseCommands through Invoke, so the players list, the chaser and the
 * timers change only on the window thread. Coordinate updates trigger collision tests, and a tag
 * swaps the chaser, adjusts scores and restarts the round. Two 30-second window timers end rounds
 * and matches. Outgoing messages are ASCII text ended by ';' and go to one player, to all, or to
 * all but the sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace Tag.Server
{
public class SocketServer : Form
{
    // Socket
    #region Attributes

    private Label serverIP;
    private RichTextBox richTextBoxReceivedMsg;
    private TextBox textBoxPort;
    private Label consoleText;
    private Button buttonStopListen;
    private Label serverPort;
    private RichTextBox richTextBoxSendMsg;
    private TextBox textBoxIP;
    private Button buttonStartListen;
    private Button buttonSendMsg;
    private Button buttonClose;
    private ListBox listBoxClientList;
    private Label connectedClients;
    private Button btnClear;

    // This is the main socket on which the server listens
    private Socket m_mainSocket;

    // Callback
    public System.AsyncCallback pfnWorkerCallBack;

    // Game Logic
    private Main main;
    /// <summary>
    /// Splits incoming text into a command word and, for coordinates, X and Y values that are read
    /// back after parsing.
    /// </summary>
    private ParseServerData parseServerData;
    /// <summary>
    /// Tick counts before a round or match ends. The handlers restart only once the count has
    /// fallen below zero, so a value of n gives n + 2 ticks of 30 seconds.
    /// </summary>
    private int defaultRoundTicks = 1;
    private int defaultMatchTicks = 5;
    private System.Windows.Forms.Timer RoundClock;
    /// <summary>
    /// Counts down on each RoundClock tick and is reset from defaultRoundTicks whenever the round
    /// timer starts.
    /// </summary>
    private int roundTicks;
    private System.Windows.Forms.Timer MatchClock;
    private int matchTicks;
    private Random random = new Random();
    /// <summary>
    /// Indexed by the player ID given at connect time. A disconnected player's slot is set to null
    /// rather than removed, so later IDs keep their positions.
    /// </summary>
    private List<PlayerData> players = new List<PlayerData>();
    /// <summary>
    /// -1 means no chaser is assigned, as before anyone connects or after RemoveConnections.
    /// </summary>
    private int chaserPlayerID = -1;
    /// <summary>
    /// Number of connected players. It can be smaller than players.Count, because disconnected
    /// slots stay in the list.
    /// </summary>
    private int currentPlayers;

    #endregion

    /// <summary>
    /// Builds the controls first, because GetIP fills textBoxIP and startServer reads textBoxPort.
    /// The server then starts listening at once on the default port text.
    /// </summary>
    public SocketServer(Main main)
    {
        InitializeComponent();

        this.main = main;

        currentPlayers = 0;

        parseServerData = new ParseServerData();
        textBoxIP.Text = GetIP();

        startServer();
    }

    #region Layout

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SocketServer));
        this.buttonClose = new System.Windows.Forms.Button();
        this.buttonSendMsg = new System.Windows.Forms.Button();
        this.buttonStartListen = new System.Windows.Forms.Button();
        this.textBoxIP = new System.Windows.Forms.TextBox();
        this.richTextBoxSendMsg = new System.Windows.Forms.RichTextBox();
        this.serverPort = new System.Windows.Forms.Label();
        this.buttonStopListen = new System.Windows.Forms.Button();
        this.consoleText = new System.Windows.Forms.Label();
        this.textBoxPort = new System.Windows.Forms.TextBox();
        this.richTextBoxReceivedMsg = new System.Windows.Forms.RichTextBox();
        this.serverIP = new System.Windows.Forms.Label();
        this.listBoxClientList = new System.Windows.Forms.ListBox();
        this.connectedClients = new System.Windows.Forms.Label();
        this.btnClear = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // buttonClose
        // 
        this.buttonClose.Location = new System.Drawing.Point(645, 465);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new System.Drawing.Size(110, 24);
        this.buttonClose.TabIndex = 11;
        this.buttonClose.Text = "Close";
        this.buttonClose.Click += new System.EventHandler(this.ButtonCloseClick);
        // 
        // buttonSendMsg
        // 
        this.buttonSendMsg.Location = new System.Drawing.Point(645, 435);
        this.buttonSendMsg.Name = "buttonSendMsg";
        this.buttonSendMsg.Size = new System.Drawing.Size(51, 24);
        this.buttonSendMsg.TabIndex = 7;
        this.buttonSendMsg.Text = "Send";
        this.buttonSendMsg.Click += new System.EventHandler(this.ButtonSendMsgClick);
        // 
        // buttonStartListen
        // 
        this.buttonStartListen.BackColor = System.Drawing.Color.Blue;
        this.buttonStartListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.buttonStartListen.ForeColor = System.Drawing.Color.Yellow;
        this.buttonStartListen.Location = new System.Drawing.Point(227, 16);
        this.buttonStartListen.Name = "buttonStartListen";
        this.buttonStartListen.Size = new System.Drawing.Size(88, 40);
        this.buttonStartListen.TabIndex = 4;
        this.buttonStartListen.Text = "Start Listening";
        this.buttonStartListen.UseVisualStyleBackColor = false;
        this.buttonStartListen.Click += new System.EventHandler(this.ButtonStartListenClick);
        // 
        // textBoxIP
        // 
        this.textBoxIP.Location = new System.Drawing.Point(88, 16);
        this.textBoxIP.Name = "textBoxIP";
        this.textBoxIP.ReadOnly = true;
        this.textBoxIP.Size = new System.Drawing.Size(120, 20);
        this.textBoxIP.TabIndex = 12;
        // 
        // richTextBoxSendMsg
        // 
        this.richTextBoxSendMsg.Location = new System.Drawing.Point(12, 435);
        this.richTextBoxSendMsg.Name = "richTextBoxSendMsg";
        this.richTextBoxSendMsg.Size = new System.Drawing.Size(627, 24);
        this.richTextBoxSendMsg.TabIndex = 6;
        this.richTextBoxSendMsg.Text = "";
        // 
        // serverPort
        // 
        this.serverPort.Location = new System.Drawing.Point(16, 40);
        this.serverPort.Name = "serverPort";
        this.serverPort.Size = new System.Drawing.Size(48, 16);
        this.serverPort.TabIndex = 1;
        this.serverPort.Text = "Port";
        // 
        // buttonStopListen
        // 
        this.buttonStopListen.BackColor = System.Drawing.Color.Red;
        this.buttonStopListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.buttonStopListen.ForeColor = System.Drawing.Color.Yellow;
        this.buttonStopListen.Location = new System.Drawing.Point(321, 16);
        this.buttonStopListen.Name = "buttonStopListen";
        this.buttonStopListen.Size = new System.Drawing.Size(88, 40);
        this.buttonStopListen.TabIndex = 5;
        this.buttonStopListen.Text = "Stop Listening";
        this.buttonStopListen.UseVisualStyleBackColor = false;
        this.buttonStopListen.Click += new System.EventHandler(this.ButtonStopListenClick);
        // 
        // consoleText
        // 
        this.consoleText.Location = new System.Drawing.Point(16, 86);
        this.consoleText.Name = "consoleText";
        this.consoleText.Size = new System.Drawing.Size(192, 16);
        this.consoleText.TabIndex = 10;
        this.consoleText.Text = "Console";
        // 
        // textBoxPort
        // 
        this.textBoxPort.Location = new System.Drawing.Point(88, 40);
        this.textBoxPort.Name = "textBoxPort";
        this.textBoxPort.Size = new System.Drawing.Size(40, 20);
        this.textBoxPort.TabIndex = 0;
        this.textBoxPort.Text = "8000";
        // 
        // richTextBoxReceivedMsg
        // 
        this.richTextBoxReceivedMsg.BackColor = System.Drawing.SystemColors.ScrollBar;
        this.richTextBoxReceivedMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.richTextBoxReceivedMsg.Location = new System.Drawing.Point(12, 108);
        this.richTextBoxReceivedMsg.Name = "richTextBoxReceivedMsg";
        this.richTextBoxReceivedMsg.ReadOnly = true;
        this.richTextBoxReceivedMsg.Size = new System.Drawing.Size(743, 321);
        this.richTextBoxReceivedMsg.TabIndex = 9;
        this.richTextBoxReceivedMsg.Text = "";
        // 
        // serverIP
        // 
        this.serverIP.Location = new System.Drawing.Point(16, 16);
        this.serverIP.Name = "serverIP";
        this.serverIP.Size = new System.Drawing.Size(56, 16);
        this.serverIP.TabIndex = 2;
        this.serverIP.Text = "Server IP";
        // 
        // listBoxClientList
        // 
        this.listBoxClientList.BackColor = System.Drawing.SystemColors.Control;
        this.listBoxClientList.Location = new System.Drawing.Point(523, 20);
        this.listBoxClientList.Name = "listBoxClientList";
        this.listBoxClientList.Size = new System.Drawing.Size(229, 82);
        this.listBoxClientList.TabIndex = 15;
        // 
        // connectedClients
        // 
        this.connectedClients.Location = new System.Drawing.Point(415, 20);
        this.connectedClients.Name = "connectedClients";
        this.connectedClients.Size = new System.Drawing.Size(102, 16);
        this.connectedClients.TabIndex = 16;
        this.connectedClients.Text = "Connected Clients:";
        // 
        // btnClear
        // 
        this.btnClear.Location = new System.Drawing.Point(702, 435);
        this.btnClear.Name = "btnClear";
        this.btnClear.Size = new System.Drawing.Size(53, 24);
        this.btnClear.TabIndex = 17;
        this.btnClear.Text = "Clear";
        this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
        // 
        // SocketServer
        // 
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.ClientSize = new System.Drawing.Size(764, 501);
        this.Controls.Add(this.btnClear);
        this.Controls.Add(this.connectedClients);
        this.Controls.Add(this.listBoxClientList);
        this.Controls.Add(this.textBoxIP);
        this.Controls.Add(this.textBoxPort);
        this.Controls.Add(this.buttonClose);
        this.Controls.Add(this.consoleText);
        this.Controls.Add(this.richTextBoxReceivedMsg);
        this.Controls.Add(this.buttonSendMsg);
        this.Controls.Add(this.richTextBoxSendMsg);
        this.Controls.Add(this.buttonStopListen);
        this.Controls.Add(this.buttonStartListen);
        this.Controls.Add(this.serverIP);
        this.Controls.Add(this.serverPort);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name = "SocketServer";
        this.Text = "Tag - Dedicated Server";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.form_FormClosing);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    #region Game Logic

    private void ButtonStartListenClick(object sender, EventArgs e)
    {
        startServer();
    }

    private void startServer()
    {
        try
        {
            if (textBoxPort.Text == "")
            {
                MessageBox.Show("Please enter a Port Number");
                return;
            }

            string port = textBoxPort.Text;
            // Convert.ToUInt16 throws FormatException on non-numeric text and OverflowException
            // above 65535, e.g. "70000". Both are caught below and shown in a message box.
            int port_no = Convert.ToUInt16(port);

            // Create the listening socket...
            m_mainSocket = new Socket(AddressFamily.InterNetwork,
                                      SocketType.Stream,
                                      ProtocolType.Tcp);

            m_mainSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);

            // IPAddress.Any accepts connections on every local IPv4 interface, not only the
            // address shown in textBoxIP.
            IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, port_no);

            // Bind to local IP Address...
            m_mainSocket.Bind(ipLocal);

            // Start listening...
            m_mainSocket.Listen(4);

            // Create the call back for any client connections...
            m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);

            // Start is disabled while listening, and Stop re-enables it.
            UpdateControls(true);

            // The round and match countdowns begin as soon as the server listens, even when no
            // player has connected.
            startTimers();
        }
        catch (SocketException se)
        {
            MessageBox.Show(se.Message);
        }
        catch (FormatException fe)
        {
            MessageBox.Show(fe.Message);
        }
        catch (OverflowException oe)
        {
            MessageBox.Show(oe.Message);
        }
    }

    private void UpdateControls(bool listening)
    {
        buttonStartListen.Enabled = !listening;
        buttonStopListen.Enabled = listening;
    }

    private void startTimers()
    {
        startRoundTimer();
        startMatchTimer();
    }
    private void stopTimers()
    {
        stopRoundTimer();
        stopMatchTimer();
    }

    private void startRoundTimer()
    {
        // A new Timer object is created on every start, and stopRoundTimer drops the old one, so
        // each round gets a fresh timer with its own handler.
        roundTicks = defaultRoundTicks;
        // 30 seconds
        RoundClock = new System.Windows.Forms.Timer();
        this.RoundClock.Interval = 30000;
        this.RoundClock.Start();
        this.RoundClock.Tick += new System.EventHandler(this.RoundTimer_Tick);
    }
    private void startMatchTimer()
    {
        matchTicks = defaultMatchTicks;
        // 30 seconds
        MatchClock = new System.Windows.Forms.Timer();
        this.MatchClock.Interval = 30000;
        this.MatchClock.Start();
        this.MatchClock.Tick += new System.EventHandler(this.MatchTimer_Tick);
    }
    /// <summary>
    /// Does nothing when no timer exists.
    /// </summary>
    private void stopRoundTimer()
    {
        if (RoundClock != null)
        {
            RoundClock.Stop();
            RoundClock = null;
        }
    }
    private void stopMatchTimer()
    {
        if (MatchClock != null)
        {
            MatchClock.Stop();
            MatchClock = null;
        }
    }

    /// <summary>
    /// With defaultRoundTicks of 1, the count goes from 1 to 0 on the first tick and from 0 to -1
    /// on the second. The third tick, 90 seconds in, restarts the round with no scorer and a random
    /// chaser.
    /// </summary>
    private void RoundTimer_Tick(object sender, EventArgs e)
    {
        if (roundTicks >= 0)
        {
            roundTicks--;
            return;
        }
        else
        {
            RoundRestart(-1, -1);
        }
    }

    /// <summary>
    /// Uses the same countdown as rounds. The default of 5 reaches -1 on the sixth tick, and the
    /// seventh tick, at 210 seconds, ends the match.
    /// </summary>
    private void MatchTimer_Tick(object sender, EventArgs e)
    {
        if (matchTicks >= 0)
        {
            matchTicks--;
            return;
        }
        else
        {
            MatchRestart();
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread when a connection arrives. The new player's setup runs
    /// synchronously on the window thread through Invoke, and only then is the next BeginAccept
    /// issued, so accepts are handled one at a time. ObjectDisposedException is ignored because
    /// EndAccept raises it after m_mainSocket has been closed.
    /// </summary>
    public void OnClientConnect(IAsyncResult asyn)
    {
        try
        {
            Socket workerSocket = m_mainSocket.EndAccept(asyn);

            // The players, the chaser and the clocks are kept on the window's thread.
            this.Invoke(new MethodInvoker(delegate
            {
                // Generate a unique playerID
                int playerID = players.Count;
                // The new ID is the current list length, so it is also the player's index. IDs of
                // dropped players are not reused until RemoveConnections clears the list. The
                // start spot avoids overlapping any live player.
                int[] random = SafeRandom();

                // Add connected player to the players list
                players.Add(new PlayerData(workerSocket, playerID, random[0], random[1]));
                currentPlayers++;

                // When this is the only connected player, it is drawn as chaser. Otherwise the
                // existing chaser is kept.
                if (currentPlayers.Equals(1))
                {
                    generateRandomChaser();
                }

                // Send Connect Message to client
                sendPM("chaser " + chaserPlayerID, playerID);
                // The newcomer learns its own ID and position privately. Everyone else gets a
                // 'connected' line from the next call, which skips this ID.
                sendPM("joined " + playerID + " " + players[playerID].X + "," + players[playerID].Y, playerID);

                // Send Connected Message to all clients
                sendMessage("connected " + playerID + " " + players[playerID].X + "," + players[playerID].Y, playerID);

                string connected = "Client playerID: " + playerID + " Connected";

                AppendToRichEditControl(connected);
                UpdateClientListControl();

                // Starts the receive loop for this socket. OnDataReceived re-arms it after each
                // read.
                WaitForData(workerSocket, playerID);
            }));

            m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);

        }
        catch (ObjectDisposedException)
        { }
        catch (SocketException se)
        {
            MessageBox.Show(se.Message);
        }
    }

    /// <summary>
    /// Each read gets a new SocketPacketServer, passed as the async state, so OnDataReceived knows
    /// which socket and player ID the bytes came from. The callback delegate is created once and
    /// reused for every socket.
    /// </summary>
    public void WaitForData(System.Net.Sockets.Socket soc, int playerID)
    {
        try
        {
            if (pfnWorkerCallBack == null)
            {
                // Specify the call back function which is to be invoked when there is any write activity by the connected client
                pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
            }

            SocketPacketServer theSocPkt = new SocketPacketServer(soc, playerID);

            //Start receiving any data written by the connected client
            // asynchronously
            soc.BeginReceive(theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length, SocketFlags.None, pfnWorkerCallBack, theSocPkt);
        }
        catch (SocketException se)
        {
            MessageBox.Show(se.Message);
        }
        catch (NullReferenceException)
        { }
    }

    /// <summary>
    /// Decodes one read as UTF-8 and splits it on ';' into commands. The char array is one longer
    /// than the byte count, so text ending in ';' leaves a final piece of '\0' that is skipped. For
    /// example, "coor 10,20;setname x;" yields "coor 10,20", "setname x" and "\0", and only the
    /// first two are parsed.
    /// </summary>
    public void OnDataReceived(IAsyncResult asyn)
    {
        SocketPacketServer theSockId = (SocketPacketServer)asyn.AsyncState;
        int playerID = theSockId.playerID;

        try
        {
            int iRx = theSockId.currentSocket.EndReceive(asyn);
            // A zero-byte read means the peer closed the connection. Throwing ConnectionReset
            // sends it down the same cleanup path as an abrupt disconnect.
            if (iRx == 0)
            {
                // The player closed the connection: leave as on a reset.
                throw new SocketException((int)SocketError.ConnectionReset);
            }

            char[] chars = new char[iRx + 1];
            System.Text.Decoder d = System.Text.Encoding.UTF8.GetDecoder();

            d.GetChars(theSockId.dataBuffer, 0, iRx, chars, 0);

            string data = new string(chars);
            string received = "From playerID: " + playerID + " - " + data;

            AppendToRichEditControl(received);

            string[] messages = data.Split(';');

            for (int i = 0; i < messages.Length; i++)
            {
                if (messages[i].Length > 0 && messages[i][0] != '\0')
                {
                    // Cleaning Whitespace in front
                    if (char.IsWhiteSpace(messages[i][0]))
                    {
                        // Only leading whitespace is trimmed. For example, after "a; b" the second
                        // piece " b" becomes "b".
                        messages[i] = messages[i].TrimStart();
                    }

                    // Invoke blocks this thread until the command has run on the window thread,
                    // which keeps the commands from one read in order.
                    this.Invoke(new Action<string, int>(this.parseCommands), messages[i], playerID);
                }
            }

            // Re-arming only after every command has run means one socket never has two reads
            // pending.
            WaitForData(theSockId.currentSocket, theSockId.playerID);

        }
        catch (ObjectDisposedException)
        {
            // Reached once Stop or Close has closed the socket, and the receive loop for it ends
            // here.
            System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed");
        }
        catch (SocketException se)
        {
            if (se.SocketErrorCode == SocketError.ConnectionReset)
            {
                // Cleanup runs on the window thread. The disconnect broadcast reads
                // players[playerID], so it must come before the slot is set to null. If this
                // player was the chaser, a new one is drawn from those left.
                this.Invoke(new MethodInvoker(delegate
                {
                    string disconnected = "Client PlayerID: " + playerID + " Disconnected";

                    currentPlayers--;

                    sendDisconnectMessageToClients(playerID);
                    AppendToRichEditControl(disconnected);

                    theSockId.currentSocket.Close();
                    players[playerID] = null;

                    if (chaserPlayerID.Equals(playerID))
                    {
                        chaserPlayerID = -1;
                        generateRandomChaser();
                    }

                    UpdateClientListControl();
                }));
            }
            else
            {
                MessageBox.Show(se.Message);
            }
        }
    }

    /// <summary>
    /// Dispatches on the command word returned by parseCommand. It passes the text after that
    /// word's length on to the handler, so the separating space stays in. Runs only on the window
    /// thread, via Invoke from OnDataReceived.
    /// </summary>
    private void parseCommands(string data, int playerID)
    {
        string cmd = parseServerData.parseCommand(data);

        switch (cmd)
        {
            case "coor":
                {
                    parseServerData.parseCoordinatesData(data.Substring(cmd.Length));

                    // A position update moves the player, tests it against the others, then relays
                    // the new spot to everyone except the sender.
                    if (players[playerID] != null)
                    {
                        players[playerID].X = parseServerData.X;
                        players[playerID].Y = parseServerData.Y;
                    }

                    // Simple detection
                    CollisionDetection(playerID);
                    sendCoordinateMessageToClients(playerID);

                    break;
                }
            case "setname":
                {
                    // The name keeps every character after the command word, including the
                    // separating space.
                    string name = data.Substring(cmd.Length);
                    players[playerID].Name = name;

                    sendNameToClients(playerID);

                    break;
                }
            case "update":
                {
                    // Lets a client that joined late receive a 'connected' line for every other
                    // player still present.
                    sendAllPlayersToClients(playerID);

                    break;
                }
            default:
                {
                    AppendToRichEditControl("Unknown command: " + cmd);
                    break;
                }
        }
    }

    private void sendCoordinateMessageToClients(int fromPlayerID)
    {
        string MsgToSend = "coor " + players[fromPlayerID].Number + " " + players[fromPlayerID].X + "," + players[fromPlayerID].Y;
        sendMessage(MsgToSend, fromPlayerID);
    }
    private void sendNameToClients(int fromPlayerID)
    {
        string MsgToSend = "name " + players[fromPlayerID].Number + " " + players[fromPlayerID].Name;
        sendMessage(MsgToSend, fromPlayerID);
    }

    /// <summary>
    /// Tests the mover's 16x16 box against each other live player and acts on the first overlap
    /// only. Edge contact counts one way only. With the mover at (100,100), a player at (116,100)
    /// collides because 116 &gt;= 116. A player at (84,100) does not, because 100 &lt; 100 fails.
    /// </summary>
    private void CollisionDetection(int fromPlayerID)
    {
        // Self
        int fromPositionX = players[fromPlayerID].X;
        int fromPositionY = players[fromPlayerID].Y;
        int fromSizeX = 16;
        int fromSizeY = 16;

        for (int i = 0; i < players.Count; i++)
        {
            // Enemy
            if (fromPlayerID != i && players[i] != null)
            {
                if (fromPositionX + fromSizeX >= players[i].X && fromPositionX < players[i].X + fromSizeX &&
                    fromPositionY + fromSizeY >= players[i].Y && fromPositionY < players[i].Y + fromSizeY)
                {
                    Collision(fromPlayerID, players[i].Number);
                    break;
                }
            }
        }
    }
   
    /// <summary>
    /// Chooses at random among the Number values of live players, or returns -1 when none is
    /// connected. The Count check matters because Random.Next(0) returns 0, and indexing an empty
    /// list would throw.
    /// </summary>
    private int generateRandomPlayerID()
    {
        // Get all player id's that aren't null
        int playerID = -1;
        List<int> playerIDs = new List<int>();

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                playerIDs.Add(players[i].Number);
            }
        }

        int index = random.Next(playerIDs.Count);

        if (playerIDs.Count > 0 && index >= 0)
        {
            playerID = playerIDs[index];
        }

        return playerID;
    }

    /// <summary>
    /// Only the chaser's own move scores. If the mover is the chaser, it gains a point, the touched
    /// player loses one and becomes the new chaser. When a runner moves into the chaser, both IDs
    /// stay -1, so the round restarts with no scorer and a random chaser. With no chaser at all, a
    /// random one is chosen here and RoundRestart chooses again.
    /// </summary>
    private void Collision(int fromPlayerID, int toPlayerID)
    {
        int currentChaserID = -1;
        int nextChaserPlayerID = -1;

        // Two players that both run from the chaser touch: that is no tag.
        if (chaserPlayerID != -1 && fromPlayerID != chaserPlayerID && toPlayerID != chaserPlayerID)
        {
            return;
        }

        if (chaserPlayerID != -1)
        {
            if (fromPlayerID == chaserPlayerID)
            {
                if (players[fromPlayerID] != null)
                {
                    players[fromPlayerID].scoreUp();
                }
                else
                {
                    MessageBox.Show("Server - Out of bounce");
                }

                if (players[toPlayerID] != null)
                {
                    players[toPlayerID].scoreDown();
                }
                else
                {
                    MessageBox.Show("Server - Out of bounce");
                }

                currentChaserID = fromPlayerID;
                nextChaserPlayerID = toPlayerID;
            }
        }
        else
        {
            generateRandomChaser();
        }

        RoundRestart(currentChaserID, nextChaserPlayerID);
    }

    private void sendDisconnectMessageToClients(int fromPlayerID)
    {
        string MsgToSend = "disconnected " + players[fromPlayerID].Number;
        sendMessage(MsgToSend, fromPlayerID);
    }

    /// <summary>
    /// Sends toPlayerID one 'connected' line per other live player. The loop index is compared with
    /// the requester's Number to skip itself.
    /// </summary>
    private void sendAllPlayersToClients(int toPlayerID)
    {
        if (toPlayerID >= 0)
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[toPlayerID].Number != i && players[i] != null)
                {
                    string MsgToSend = "connected " + players[i].Number + " " + players[i].X + "," + players[i].Y;
                    sendPM(MsgToSend, toPlayerID);
                }
            }
        }
    }

    private void StartMatch()
    {
        generateRandomChaser();
    }

    /// <summary>
    /// Clients receive the new positions first, then 'roundended' with the tagging chaser's ID if
    /// there was one, then the new chaser. The round timer is stopped first and a fresh one started
    /// last, so a tag mid-round restarts the full countdown.
    /// </summary>
    private void RoundRestart(int currentChaserID, int nextChaserPlayerID)
    {
        stopRoundTimer();

        ResetPlayerPositions();

        if (currentChaserID != -1)
        {
            sendMessage("roundended " + currentChaserID);
        }
        else
        {
            sendMessage("roundended");
        }

        if (nextChaserPlayerID != -1)
        {
            chaserPlayerID = nextChaserPlayerID;
            sendMessage("chaser " + chaserPlayerID);
        }
        else
        {
            generateRandomChaser();
        }

        startRoundTimer();
    }

    /// <summary>
    /// Moves players one at a time. Each new spot avoids both the players already moved and the old
    /// spots of those not yet moved. Positions are broadcast only after every player has one.
    /// </summary>
    private void ResetPlayerPositions()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                int[] random = SafeRandom();
                players[i].X = random[0];
                players[i].Y = random[1];
            }
        }

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
               string MsgToSend = "coor " + players[i].Number + " " + players[i].X + "," + players[i].Y;
               sendMessage(MsgToSend);
            }
        }
    }

    /// <summary>
    /// The winner is the first player with the highest score above zero. For example, scores 2, 3,
    /// 3 pick the second player. If nobody scored, 'matchended' goes out with no winner. Scores are
    /// then zeroed, positions reset and both timers restarted.
    /// </summary>
    private void MatchRestart()
    {
        stopTimers();

        int highScore = 0;
        PlayerData winner = null;

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null && players[i].Score > highScore)
            {
                highScore = players[i].Score;
                winner = players[i];
            }
        }

        if (winner != null)
        {
            sendMessage("matchended " + winner.Number + " " + winner.Score);
        }
        else
        {
            sendMessage("matchended");
        }

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                players[i].Score = 0;
            }
        }
        ResetPlayerPositions();

        generateRandomChaser();

        startTimers();
    }

    /// <summary>
    /// Leaves the current chaser unchanged when no player is connected.
    /// </summary>
    private void generateRandomChaser()
    {
        int playerID = generateRandomPlayerID();

        if (playerID != -1)
        {
            chaserPlayerID = playerID;
            sendMessage("chaser " + chaserPlayerID);
        }
    }

    /// <summary>
    /// BeginInvoke queues the append without waiting, so a worker thread does not block on the
    /// window.
    /// </summary>
    private void AppendToRichEditControl(string msg)
    {
        // This method is called from a worker thread created by the PC
        // In order to access the TextBox we have to invoke the method using a delegate

        if (this.InvokeRequired)
        {
            object[] pList = { msg };

            richTextBoxReceivedMsg.BeginInvoke(new UpdateRichEditCallback(this.OnUpdateRichEdit), pList);
        }
        else
        {
            OnUpdateRichEdit(msg);
        }
    }

    private void OnUpdateRichEdit(string msg)
    {
        richTextBoxReceivedMsg.AppendText(msg + "\n");
    }

    /// <summary>
    /// Marshals the list refresh to the window thread when called from elsewhere, without waiting
    /// for it.
    /// </summary>
    private void UpdateClientListControl()
    {
        if (this.InvokeRequired)
        {
            this.listBoxClientList.BeginInvoke(new UpdateClientListCallback(this.UpdateClientList));
        }
        else
        {
            UpdateClientList();
        }
    }

    private void ButtonSendMsgClick(object sender, EventArgs e)
    {
        sendMessage(richTextBoxSendMsg.Text);
    }

    /// <summary>
    /// Sockets are closed before the list is cleared, because CloseSockets walks players to reach
    /// each one.
    /// </summary>
    private void ButtonStopListenClick(object sender, EventArgs e)
    {
        CloseSockets();
        RemoveConnections();
        stopTimers();

        UpdateControls(false);
        UpdateClientListControl();
    }

    /// <summary>
    /// Returns the first IPv4 address that is not loopback, falling back to the first address of
    /// any family. The result is only displayed.
    /// </summary>
    private string GetIP()
    {
        string strHostName = Dns.GetHostName();

        IPHostEntry iphostentry = Dns.GetHostEntry(strHostName);

        foreach (IPAddress address in iphostentry.AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
            {
                return address.ToString();
            }
        }
        return iphostentry.AddressList[0].ToString();
    }

    private void ButtonCloseClick(object sender, EventArgs e)
    {
        CloseSockets();
        RemoveConnections();

        this.Close();
    }

    private void CloseSockets()
    {
        if (m_mainSocket != null)
        {
            m_mainSocket.Close();
        }

    for (int i = 0; i < players.Count; i++)
    {
        if (players[i] != null)
        {
           players[i].Socket.Close();
        }
    }
   }

    /// <summary>
    /// Clearing the list makes the next connection's ID 0 again.
    /// </summary>
    private void RemoveConnections()
    {
        players.Clear();
        currentPlayers = 0;
        chaserPlayerID = -1;
    }

    /// <summary>
    /// Lists the index of each live player whose socket still reports Connected.
    /// </summary>
    private void UpdateClientList()
    {
        listBoxClientList.Items.Clear();

        for (int i = 0; i < players.Count; i++)
        {
            string connected = Convert.ToString(i);

            if (players[i] != null)
            {
                Socket workerSocket = players[i].Socket;
                if (workerSocket.Connected)
                {
                    listBoxClientList.Items.Add(connected);
                }
            }
        }
    }

    private void SendConnectedMessageToAllClients(int fromPlayerID)
    {
        string connectedMessage = "connected " + fromPlayerID + " " + players[fromPlayerID].X + "," + players[fromPlayerID].Y;
        sendMessage(connectedMessage, fromPlayerID);
    }

    /// <summary>
    /// Broadcasts to every live, connected player. The ';' ends each message, the same separator
    /// the server splits incoming text on. A send error is shown and the loop moves on to the next
    /// player.
    /// </summary>
    private void sendMessage(string msg)
    {
        // Convert the reply to byte array
        byte[] byData = System.Text.Encoding.ASCII.GetBytes(msg + ";");

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                Socket workerSocket = players[i].Socket;

                if (workerSocket.Connected)
                {
                    try
                    {
                        workerSocket.Send(byData);
                    }
                    catch (SocketException se)
                    {
                        MessageBox.Show(se.Message);
                    }
                }
            }
        }

        AppendToRichEditControl(msg);
    }

    /// <summary>
    /// Works like the broadcast but skips the list index equal to fromPlayerID, and logs each send.
    /// </summary>
    private void sendMessage(string msg, int fromPlayerID)
    {
        // Convert the reply to byte array
        byte[] byData = System.Text.Encoding.ASCII.GetBytes(msg + ";");

        for (int i = 0; i < players.Count; i++)
        {
            if (fromPlayerID != i && players[i] != null)
            {
                Socket workerSocket = players[i].Socket;

                if (workerSocket.Connected)
                {
                    try
                    {
                        workerSocket.Send(byData);
                        AppendToRichEditControl("Send to PlayerID: " + i + " - " + msg + "\n");
                    }
                    catch (SocketException se)
                    {
                        MessageBox.Show("Error: " + se.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends to one player only. A null slot is ignored.
    /// </summary>
    private void sendPM(string msg, int toPlayerID)
    {
        if (players[toPlayerID] != null)
        {
            // Convert the reply to byte array
            byte[] byData = System.Text.Encoding.ASCII.GetBytes(msg + ";");

            Socket workerSocket = players[toPlayerID].Socket;

            if (workerSocket.Connected)
            {
                try
                {
                    workerSocket.Send(byData);
                    AppendToRichEditControl("Send to PlayerID: " + toPlayerID + " - " + msg + "\n");
                }
                catch (SocketException se)
                {
                    MessageBox.Show("Error: " + se.Message);
                }
            }
        }
    }

    private void btnClear_Click(object sender, EventArgs e)
    {
        richTextBoxReceivedMsg.Clear();
    }

    /// <summary>
    /// Closing the server window also closes the Main form passed to the constructor.
    /// </summary>
    private void form_FormClosing(object sender, FormClosingEventArgs e)
    {
        main.Close();
    }

    // Callback
    public delegate void UpdateRichEditCallback(string text);
    public delegate void UpdateClientListCallback();

    /// <summary>
    /// Draws X and Y in 0 to 399 and redraws both whenever the 16x16 box overlaps a live player by
    /// the collision test. After each redraw the scan restarts from the first player, and the loop
    /// ends only when the spot clears every player.
    /// </summary>
    private int[] SafeRandom()
    {
        bool done = false;
        int[] positions = new int[2];
        int x = random.Next(0, 400);
        int y = random.Next(0, 400);
        int sizeX = 16;
        int sizeY = 16;

        while (!done)
        {
            done = true;
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null &&
                    x + sizeX >= players[i].X && x < players[i].X + sizeX &&
                    y + sizeY >= players[i].Y && y < players[i].Y + sizeY)
                {
                    done = false;
                    x = random.Next(0, 400);
                    y = random.Next(0, 400);
                    break;
                }
            }
        }

        positions[0] = x;
        positions[1] = y;

        return positions;
    }

    #endregion
}
}
