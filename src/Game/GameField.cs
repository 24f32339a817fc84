/*
 * The window in which a client plays tag: connection fields, a player list and a panel with one
 * 16-pixel image per player. SocketClient posts each received command to ReceivedData on the
 * window's thread. ReceivedData reads the command word through ParseGameData and then adds, moves,
 * hides or restyles pieces. W, A, S and D key presses on the focused panel move the own piece
 * locally and send its position as a coor command. Pions holds the pieces by index, and
 * MyPionNumber and MyPlayerID identify the own piece; both return to -1 when the client
 * disconnects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tag.Client;

namespace Tag.Game
{
    // Spelveld
    public class GameField : Form
    {
        private Main main;
        /// <summary>
        /// Matches the signature of addPictureBox so that addPion can hand it to BeginInvoke with
        /// an object array of the four arguments.
        /// </summary>
        public delegate void AddPictureBoxCallback(int pionNr, int x, int y, bool myPion);
        /// <summary>
        /// Holds one piece per player in arrival order. A player who leaves becomes a null slot
        /// instead of being removed, so every index, MyPionNumber included, stays valid until a
        /// disconnect clears the whole list.
        /// </summary>
        private List<Pion> Pions = new List<Pion>();

        /// <summary>
        /// Keeps the fields of the last parsed command; ReceivedData reads X, Y, PlayerID or
        /// PlayerScore straight after each parse call.
        /// </summary>
        private ParseGameData parseGameData;
        private Sound gameSound;
        /// <summary>
        /// Marks MyPionNumber and MyPlayerID as not yet assigned until a joined message arrives.
        /// </summary>
        private const int INVALID_VALUE = -1;
        private SocketClient socketClient;

        private Panel playArea;
        private Button connectToServer;
        private Button disconnectFromServer;

        private TextBox serverIP;
        private TextBox serverPort;
        private RichTextBox chat;

        private Label ip;
        private Label port;

        private TextBox statusMessage;
        private Label statusLabel;
        private Button sendChatMessage;
        private Label playerLabel;

        private int myPionNumber;

        private int myPlayerID;

        private ListBox playerList;

        /// <summary>
        /// Player ID from the last chaser message. It is 0 until such a message arrives, so before
        /// that a piece with player ID 0 gets the chaser image.
        /// </summary>
        private int currentChaserPlayerID;

        public GameField(Main main)
        {
            this.main = main;
            this.InitializeComponent();
            this.gameSound = new Sound();
            this.parseGameData = new ParseGameData();
            // Passes this form so the socket client can post received commands and control updates
            // back to it.
            this.socketClient = new SocketClient(this);
            this.MyPionNumber = INVALID_VALUE;
            this.MyPlayerID = INVALID_VALUE;
            // Step in pixels for each movement key; the field is static, so every GameField shares
            // it.
            moving = 6;

            this.serverIP.Text = this.GetIP();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GameField));
            this.playArea = new System.Windows.Forms.Panel();
            this.connectToServer = new System.Windows.Forms.Button();
            this.disconnectFromServer = new System.Windows.Forms.Button();
            this.serverIP = new System.Windows.Forms.TextBox();
            this.serverPort = new System.Windows.Forms.TextBox();
            this.ip = new System.Windows.Forms.Label();
            this.chat = new System.Windows.Forms.RichTextBox();
            this.port = new System.Windows.Forms.Label();
            this.statusMessage = new System.Windows.Forms.TextBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.sendChatMessage = new System.Windows.Forms.Button();
            this.playerLabel = new System.Windows.Forms.Label();
            this.playerList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // playArea
            // 
            this.playArea.BackColor = System.Drawing.SystemColors.Window;
            this.playArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.playArea.Location = new System.Drawing.Point(12, 116);
            this.playArea.Name = "playArea";
            this.playArea.Size = new System.Drawing.Size(844, 425);
            this.playArea.TabIndex = 0;
            this.playArea.Paint += new System.Windows.Forms.PaintEventHandler(this.playArea_Paint);
            this.playArea.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PlayArea_MouseClick);
            this.playArea.MouseHover += new System.EventHandler(this.PlayArea_MouseHover);
            this.playArea.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.PlayArea_PreviewKeyDownPlayArea);
            // 
            // connectToServer
            // 
            this.connectToServer.Location = new System.Drawing.Point(306, 2);
            this.connectToServer.Name = "connectToServer";
            this.connectToServer.Size = new System.Drawing.Size(75, 23);
            this.connectToServer.TabIndex = 1;
            this.connectToServer.Text = "Connect";
            this.connectToServer.UseVisualStyleBackColor = true;
            this.connectToServer.Click += new System.EventHandler(this.connectToServer_Click);
            // 
            // disconnectFromServer
            // 
            this.disconnectFromServer.Location = new System.Drawing.Point(387, 2);
            this.disconnectFromServer.Name = "disconnectFromServer";
            this.disconnectFromServer.Size = new System.Drawing.Size(75, 23);
            this.disconnectFromServer.TabIndex = 2;
            this.disconnectFromServer.Text = "Disconnect";
            this.disconnectFromServer.UseVisualStyleBackColor = true;
            this.disconnectFromServer.Click += new System.EventHandler(this.disconnectFromServer_Click);
            // 
            // serverIP
            // 
            this.serverIP.Location = new System.Drawing.Point(31, 4);
            this.serverIP.Name = "serverIP";
            this.serverIP.Size = new System.Drawing.Size(158, 20);
            this.serverIP.TabIndex = 4;
            // 
            // serverPort
            // 
            this.serverPort.Location = new System.Drawing.Point(230, 4);
            this.serverPort.Name = "serverPort";
            this.serverPort.Size = new System.Drawing.Size(70, 20);
            this.serverPort.TabIndex = 5;
            this.serverPort.Text = "8000";
            // 
            // ip
            // 
            this.ip.AutoSize = true;
            this.ip.Location = new System.Drawing.Point(9, 7);
            this.ip.Name = "ip";
            this.ip.Size = new System.Drawing.Size(20, 13);
            this.ip.TabIndex = 6;
            this.ip.Text = "IP:";
            // 
            // chat
            // 
            this.chat.Location = new System.Drawing.Point(195, 31);
            this.chat.Name = "chat";
            this.chat.Size = new System.Drawing.Size(588, 76);
            this.chat.TabIndex = 7;
            this.chat.Text = "";
            // 
            // port
            // 
            this.port.AutoSize = true;
            this.port.Location = new System.Drawing.Point(195, 7);
            this.port.Name = "port";
            this.port.Size = new System.Drawing.Size(29, 13);
            this.port.TabIndex = 8;
            this.port.Text = "Port:";
            // 
            // statusMessage
            // 
            this.statusMessage.Enabled = false;
            this.statusMessage.Location = new System.Drawing.Point(654, 4);
            this.statusMessage.Name = "statusMessage";
            this.statusMessage.Size = new System.Drawing.Size(129, 20);
            this.statusMessage.TabIndex = 9;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(608, 7);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(40, 13);
            this.statusLabel.TabIndex = 10;
            this.statusLabel.Text = "Status:";
            // 
            // sendChatMessage
            // 
            this.sendChatMessage.Location = new System.Drawing.Point(789, 30);
            this.sendChatMessage.Name = "sendChatMessage";
            this.sendChatMessage.Size = new System.Drawing.Size(66, 77);
            this.sendChatMessage.TabIndex = 11;
            this.sendChatMessage.Text = "Send";
            this.sendChatMessage.UseVisualStyleBackColor = true;
            this.sendChatMessage.Click += new System.EventHandler(this.sendChatMessage_Click);
            // 
            // playerLabel
            // 
            this.playerLabel.AutoSize = true;
            this.playerLabel.Location = new System.Drawing.Point(12, 30);
            this.playerLabel.Name = "playerLabel";
            this.playerLabel.Size = new System.Drawing.Size(58, 13);
            this.playerLabel.TabIndex = 12;
            this.playerLabel.Text = "Player List:";
            // 
            // playerList
            // 
            this.playerList.FormattingEnabled = true;
            this.playerList.Location = new System.Drawing.Point(12, 51);
            this.playerList.Name = "playerList";
            this.playerList.Size = new System.Drawing.Size(177, 56);
            this.playerList.TabIndex = 3;
            // 
            // GameField
            // 
            this.ClientSize = new System.Drawing.Size(868, 553);
            this.Controls.Add(this.playerLabel);
            this.Controls.Add(this.sendChatMessage);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.statusMessage);
            this.Controls.Add(this.port);
            this.Controls.Add(this.chat);
            this.Controls.Add(this.ip);
            this.Controls.Add(this.serverPort);
            this.Controls.Add(this.serverIP);
            this.Controls.Add(this.playerList);
            this.Controls.Add(this.disconnectFromServer);
            this.Controls.Add(this.connectToServer);
            this.Controls.Add(this.playArea);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "GameField";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "GameField";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GameField_FormClosing);
            this.Load += new System.EventHandler(this.GameField_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Index of the own piece in Pions, not a player ID; it stays INVALID_VALUE until
        /// addPictureBox places the piece from a joined message.
        /// </summary>
        public int MyPionNumber
        {
            get
            {
                return myPionNumber;
            }
            set
            {
                myPionNumber = value;
            }
        }



        public int MyPlayerID
        {
            get
            {
                return myPlayerID;
            }
            set
            {
                myPlayerID = value;
            }
        }

        /// <summary>
        /// Posts the work to the UI thread and returns at once, behind the messages already posted
        /// by the socket receive callback. MyPionNumber is therefore not yet set when addYourPion returns.
        /// </summary>
        public void addPion(int pionNr, int x, int y, bool myPion = false)
        {
            AddPictureBoxCallback methodDelegate = new AddPictureBoxCallback(this.addPictureBox);
            object[] arguments = new object[] { pionNr, x, y, myPion };
            this.BeginInvoke(methodDelegate, arguments);
        }

        public void addYourPion(int pionNr, int x, int y)
        {
            this.addPion(pionNr, x, y, true);
        }

        /// <summary>
        /// Runs on the UI thread through addPion. It places the piece and then restyles every
        /// piece, because the new one may be the own piece or the chaser.
        /// </summary>
        private void addPictureBox(int playerID, int x, int y, bool myPion)
        {
            Pion myPictureBox = new Pion();
            myPictureBox.BorderStyle = BorderStyle.FixedSingle;
            myPictureBox.Location = new System.Drawing.Point(x, y);
            myPictureBox.Name = "pion";
            myPictureBox.Size = new System.Drawing.Size(16, 16);
            myPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            myPictureBox.PlayerID = playerID;
            myPictureBox.TabIndex = 0;
            myPictureBox.TabStop = false;
            this.playArea.Controls.Add(myPictureBox);
            this.Pions.Add(myPictureBox);

            if (myPion)
            {
                // The new piece was just appended, so its index is Count - 1; with two pieces
                // already present this gives 2.
                MyPionNumber = this.Pions.Count - 1;
                MyPlayerID = playerID;
            }

            for (int i = 0; i < this.Pions.Count; i++)
            {
                if (Pions[i] != null)
                {
                    // The chaser check comes first, so the own piece shows the chaser image while
                    // this player is the chaser.
                    if (this.Pions[i].PlayerID == this.currentChaserPlayerID)
                    {
                        this.Pions[i].Image = Properties.Resources.chaser;
                    }
                    else if (this.Pions[i].PlayerID == this.MyPlayerID)
                    {
                        this.Pions[i].Image = Properties.Resources.you;
                    }
                    else
                    {
                        this.Pions[i].Image = Properties.Resources.others;
                    }
                }
            }
            buildPlayers();
        }

        /// <summary>
        /// Reads currentChaserPlayerID rather than its parameter, so ReceivedData sets that field
        /// before calling it.
        /// </summary>
        private void changeChaserPion(int playerID)
        {
            for (int i = 0; i < this.Pions.Count; i++)
            {
                if (Pions[i] != null)
                {
                    if (this.Pions[i].PlayerID == this.currentChaserPlayerID)
                    {
                        this.Pions[i].Image = Properties.Resources.chaser;
                    }
                    else if (this.Pions[i].PlayerID == this.MyPlayerID)
                    {
                        this.Pions[i].Image = Properties.Resources.you;
                    }
                    else
                    {
                        this.Pions[i].Image = Properties.Resources.others;
                    }
                }
            }
        }

        /// <summary>
        /// Hides only the first piece with this player ID; nulling the slot leaves the indexes of
        /// later pieces unchanged.
        /// </summary>
        public void hidePion(int playerID)
        {
            for (int i = 0; i < this.Pions.Count; i++)
            {
                if (Pions[i] != null && this.Pions[i].PlayerID == playerID)
                {
                    this.Pions[i].Hide();
                    this.Pions[i] = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the first piece with this player ID; an unknown ID moves nothing, but the form is
        /// still redrawn.
        /// </summary>
        public void updatePionLocation(int x, int y, int playerID)
        {
            for (int i = 0; i < this.Pions.Count; i++)
            {
                if (Pions[i] != null && this.Pions[i].PlayerID == playerID)
                {
                    this.Pions[i].Location = new System.Drawing.Point(x, y);
                    break;
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// Receives one command without its ';'. The commands pm, update, kick, ban and name, and
        /// any word not listed here, change nothing.
        /// </summary>
        public void ReceivedData(string data)
        {
            string command = parseGameData.parseCommand(data);
            switch(command)
            {
                case "coor":
                    parseGameData.parseCoordinatesCommand(data);
                    this.updatePionLocation(parseGameData.X, parseGameData.Y, parseGameData.PlayerID);
                    break;
                case "connected":
                    parseGameData.parseConnectedCommand(data);
                    // A connected message announces another player, so the piece is added without
                    // marking it as the own one.
                    this.addPion(parseGameData.PlayerID, parseGameData.X, parseGameData.Y);
                    break;
                case "disconnected":
                    parseGameData.parseDisconnectedCommand(data);
                    this.hidePion(parseGameData.PlayerID);
                    buildPlayers();
                    break;
                case "joined":
                    parseGameData.parseJoinedCommand(data);
                    // A joined message carries this client's own player; MyPionNumber and
                    // MyPlayerID are set only once the posted call runs.
                    this.addYourPion(parseGameData.PlayerID, parseGameData.X, parseGameData.Y);
                    break;
                case "roundended":
                    this.gameSound.playCollisionSound();
                    break;
            case "matchended":
                    parseGameData.parseMatchendCommand(data);
                    Int32 score = parseGameData.PlayerScore;
                    // A score of Int32.MinValue means the match ended without a winner.
                    if (score.Equals(Int32.MinValue))
                    {
                        MessageBox.Show("No winner");
                    }
                    else
                    {
                        MessageBox.Show("The winner is: " + parseGameData.PlayerID + " with a score of " + parseGameData.PlayerScore);
                    }
                    break;
                case "chaser":
                    parseGameData.parseChaserCommand(data);
                    this.currentChaserPlayerID = parseGameData.PlayerID;
                    this.changeChaserPion(parseGameData.PlayerID);
                    break;
                case "pm":
                case "update":
                case "kick":
                case "ban":
                case "name":
                    break;
            }
        }
            
        public void SendData(string data)
        {
            this.socketClient.sendCommand(data);
        }

        private void GameField_Load(object sender, EventArgs e)
        {
            
        }

        private string GetIP()
        {
            return "127.0.0.1";
        }

        /// <summary>
        /// Called by SocketClient when it connects or disconnects; only one of the two buttons is
        /// enabled at a time.
        /// </summary>
        public void UpdateControls(bool connected)
        {
            connectToServer.Enabled = !connected;
            disconnectFromServer.Enabled = connected;
            var statusMsg = connected ? "Connected" : "Not Connected";
            statusMessage.Text = statusMsg;
        }

        /// <summary>
        /// Rebuilds the list from Pions and skips null slots. The own entry is found by comparing
        /// index i with MyPionNumber, which matches only because nulled slots stay in place.
        /// </summary>
        private void buildPlayers()
        {

            this.playerList.Items.Clear();

            for (int i = 0; i < this.Pions.Count; i++)
            {
                if (Pions[i] != null)
                {
                    string item = "Player #" + this.Pions[i].PlayerID;

                    if (i == MyPionNumber)
                    {
                        item = item + " <-- You";
                    }

                    this.playerList.Items.Add(item);
                }
            }
        }

        private void GameField_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.socketClient.ButtonDisconnectClick(this, e);
        }

        /// <summary>
        /// Both this override and the FormClosing handler disconnect; the second call finds the
        /// socket already null and does nothing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            this.socketClient.ButtonDisconnectClick(this, e);
            base.OnFormClosing(e);
        }

        private void connectToServer_Click(object sender, EventArgs e)
        {
            var ip = this.serverIP.Text;
            var port = this.serverPort.Text;
            // Pieces kept from a connection that the server closed go first.
            this.disconnectFromServer_Click(sender, e);
            
            // SocketClient checks and parses the address and port and shows a message on empty or
            // bad input.
            this.socketClient.connectToServer(ip, port);

            // Focus returns to the play area so that its PreviewKeyDown receives the movement
            // keys.
            playArea.Focus();
        }

        private void disconnectFromServer_Click(object sender, EventArgs e)
        {
            this.socketClient.DisconnectFromServer();
            // The own piece is not known again until the next joined message.
            this.MyPionNumber = INVALID_VALUE;
            this.MyPlayerID = INVALID_VALUE;
            // The panel's controls are cleared together with Pions, so no piece stays on screen
            // without a slot.
            Pions.Clear();
            playArea.Controls.Clear();
            this.playerList.Items.Clear();
        }

        private void sendChatMessage_Click(object sender, EventArgs e)
        {
            playArea.Focus();
        }

        /// <summary>
        /// Clicking or hovering gives the play area focus for the movement keys.
        /// </summary>
        private void PlayArea_MouseClick(object sender, MouseEventArgs e)
        {
            playArea.Focus();
        }

        private void PlayArea_MouseHover(object sender, EventArgs e)
        {
            playArea.Focus();
        }

        static int moving;
        /// <summary>
        /// Moves the own piece by moving pixels inside the panel. The new position is shown at once
        /// and sent to the server without waiting for its echo.
        /// </summary>
        private void PlayArea_PreviewKeyDownPlayArea(object sender, PreviewKeyDownEventArgs e)
        {
            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;

            

            // Without a known own piece the position stays 0,0, and that is what gets sent below.
            if (MyPionNumber != INVALID_VALUE && MyPionNumber < this.Pions.Count && Pions[MyPionNumber] != null)
            {
                x = Pions[MyPionNumber].Location.X;
                y = Pions[MyPionNumber].Location.Y;
                width = Pions[MyPionNumber].Width;
                height = Pions[MyPionNumber].Height;
            }


            // Each bound tests a 2-pixel margin before a 6-pixel step. With a panel 844 wide and a
            // 16-pixel piece, D still moves from x = 825 (827 < 828) to x = 831.
            if (e.KeyCode == Keys.D && x + 2 < playArea.Width - width)
            {
                x += moving;
            }

            if (e.KeyCode == Keys.A && x - 2 > 0)
            {
                x -= moving;
            }

            if (e.KeyCode == Keys.W && y - 2 > 0)
            {
                y -= moving;
            }

            // The lower bound keeps 10 more pixels clear than the other sides do.
            if (e.KeyCode == Keys.S && y + 2 < playArea.Height - height - 10 )
            {
                y += moving;
            }

            if (MyPionNumber != INVALID_VALUE && MyPionNumber < this.Pions.Count && Pions[MyPionNumber] != null)
            {
                Pions[MyPionNumber].Location = new System.Drawing.Point(x, y);
            }

            // Sent on every key press, whether or not a movement key matched; SocketClient appends
            // the ';' that ends the command.
            this.SendData("coor " + x + "," + y);
        }

        private void playArea_Paint(object sender, PaintEventArgs e)
        {

        }

    }
}
