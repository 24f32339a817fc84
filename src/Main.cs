/*
 * Startup form offering two buttons: the server button opens a SocketServer form, and the client
 * button opens a GameField form, each constructed with this form.
 */
using System;
using System.Windows.Forms;
using Tag.Game;
using Tag.Server;

namespace Tag
{
    public partial class Main : Form
    {
        private bool isServer = true;

        public Main()
        {
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {

        }

        private void startGame()
        {
            // Each click handler sets isServer just before calling here. Show is non-modal, so
            // every click opens another window and earlier ones stay open.
            if (isServer)
            {
                Form viewField = new SocketServer(this);
                viewField.Show();
            } else
            {
                Form viewField = new GameField(this);
                viewField.Show();
            }
           
        }

        private void startServer_Click(object sender, EventArgs e)
        {
            isServer = true;
            startGame();
        }

        private void startClient_Click(object sender, EventArgs e)
        {
            isServer = false;
            startGame();
        }
    }
}
