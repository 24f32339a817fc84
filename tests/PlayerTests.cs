/*
 * Drives real player windows against a server window, both opened through the launcher, and checks
 * what a user sees: status text, button states, the player list, piece spots and images, and
 * message boxes. Moves come from simulated key presses or from console lines, which reach every
 * connected window. Steps that need a socket round trip wait with Until, while the own piece's
 * response to a key is read at once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tag.Game;
using Tag.Properties;
using Tag.Server;
using Xunit;

namespace Tag.Tests
{
    public class PlayerTests : Ui
    {
        [Fact]
        public void ConnectShowsTheOwnPieceWhereTheServerPlacedIt()
        {
            SocketServer server = this.StartServer();
            GameField window = this.ConnectPlayer();
            Assert.Equal("Connected", Text(window, "statusMessage"));
            Assert.False(Run(() => Field<Button>(window, "connectToServer").Enabled));
            Assert.True(Run(() => Field<Button>(window, "disconnectFromServer").Enabled));
            Assert.Equal(new[] { "Player #0 <-- You" }, Rows(window));

            // The server's private player list is read on the UI thread, which owns both windows.
            PlayerData placed = Run(() => Field<List<PlayerData>>(server, "players")[0]);
            Assert.Equal(new Point(placed.X, placed.Y), Location(window, 0));
            // The first player to join chases, so the own piece starts with the chaser image;
            // images are compared by their pixel at 8,8.
            Assert.Equal(Colour(Resources.chaser), Colour(window, 0));
        }

        [Fact]
        public void OtherPlayersShowUpAndAChaserLineSwitchesTheImages()
        {
            SocketServer server = this.StartServer();
            GameField window = this.ConnectPlayer();
            // The socket player joins second as player 1 and appears at the spot in its joined
            // line, with the image for other players.
            Point placed = Position(this.Join().Next("joined"));
            Assert.Equal(placed, Location(window, 1));
            Assert.Contains("Player #1", Rows(window));
            Assert.Equal(Colour(Resources.others), Colour(window, 1));

            SendFromConsole(server, "chaser 1");
            // After "chaser 1" the other piece takes the chaser image and the own piece the
            // own-player image; Until polls because the line comes over the socket.
            Until(() => Colour(window, 1) == Colour(Resources.chaser) && Colour(window, 0) == Colour(Resources.you), "the images to switch");
        }

        [Fact]
        public void KeysMoveTheOwnPieceWithinThePlayAreaAndTheOtherWindowFollows()
        {
            SocketServer server = this.StartServer();
            GameField first = this.ConnectPlayer();
            GameField second = this.ConnectPlayer();
            // The second piece moves out of the way of the first one's trip.
            Place(server, second, 1, 600, 300);
            Press(second, Keys.D);
            // One D press moves the piece 6 to the right, from 600 to 606, and the first window
            // learns of it through the server.
            Until(() => Location(first, 1) == new Point(606, 300), "the first window to follow the second piece");

            Place(server, first, 0, 826, 397);
            Press(first, Keys.D);
            Press(first, Keys.S);
            // At 826,397 the test expects D and S to change nothing, as at the right and bottom
            // edge, while A and W still step 6 each to 820,391.
            Assert.Equal(new Point(826, 397), Location(first, 0));
            Press(first, Keys.A);
            Press(first, Keys.W);
            Assert.Equal(new Point(820, 391), Location(first, 0));

            Place(server, first, 0, 2, 2);
            Press(first, Keys.A);
            Press(first, Keys.W);
            // From 2,2 a step of 6 would give -4, so A and W leave the piece where it is; S and D
            // then reach 8,8.
            Assert.Equal(new Point(2, 2), Location(first, 0));
            Press(first, Keys.S);
            Press(first, Keys.D);
            Assert.Equal(new Point(8, 8), Location(first, 0));
            Until(() => Location(second, 0) == new Point(8, 8), "the second window to follow the first piece");
        }

        private static void Place(SocketServer server, GameField window, int playerID, int x, int y)
        {
            // Console lines go to every window, so the wait checks only the given window.
            SendFromConsole(server, "coor " + playerID + " " + x + "," + y);
            Until(() => Location(window, playerID) == new Point(x, y), "the piece at " + x + "," + y);
        }

        [Fact]
        public void DisconnectEmptiesTheWindow()
        {
            this.StartServer();
            GameField window = this.ConnectPlayer();
            Click(window, "disconnectFromServer");
            Assert.Equal("Not Connected", Text(window, "statusMessage"));
            // Disconnect empties the list and removes every piece from the play area.
            Assert.Empty(Rows(window));
            Assert.Equal(0, Run(() => Field<Panel>(window, "playArea").Controls.Count));
        }

        [Fact]
        public void MatchEndShowsTheWinnerOrNoWinner()
        {
            SocketServer server = this.StartServer();
            this.ConnectPlayer();
            SendFromConsole(server, "matchended 3 5");
            // The console's matchended line opens a message box with the winner's ID and score.
            Assert.Equal("The winner is: 3 with a score of 5", MessageBoxText());
            SendFromConsole(server, "matchended");
            Assert.Equal("No winner", MessageBoxText());
        }

        [Fact]
        public void ConnectNeedsAnAddressAndAPortAndARunningServer()
        {
            GameField window = this.OpenPlayer();
            Run(() => Field<TextBox>(window, "serverPort").Text = "");
            // ClickLater is used because the message box blocks the click until MessageBoxText
            // closes it.
            ClickLater(window, "connectToServer");
            Assert.Equal("IP Address and Port Number are required to connect to the Server", MessageBoxText());

            Run(() => Field<TextBox>(window, "serverPort").Text = "x");
            ClickLater(window, "connectToServer");
            Assert.Equal("Input string was not in a correct format.", MessageBoxText());

            // A port above 32767 is tried as well; no server listens there.
            Run(() => Field<TextBox>(window, "serverPort").Text = "40000");
            ClickLater(window, "connectToServer");
            // The failure text starts with a newline, and the status stays Not Connected.
            Assert.StartsWith("\nConnection failed, is the server running?", MessageBoxText());
            Assert.Equal("Not Connected", Text(window, "statusMessage"));
            PressLater(window, Keys.D);
            Assert.Equal("Not connected!", MessageBoxText());
        }

        [Fact]
        public void StopListeningLeavesThePlayerNotConnected()
        {
            SocketServer server = this.StartServer();
            GameField window = this.ConnectPlayer();
            this.Join();
            Until(() => Rows(window).Length == 2, "the other player in the list");
            Click(server, "buttonStopListen");
            // Stop Listening closes the connection from the server side, and the window has to
            // notice that without a click.
            Until(() => Text(window, "statusMessage") == "Not Connected", "the player to notice the closed connection");

            // Connecting again shows the new connection's players alone.
            Click(server, "buttonStartListen");
            Click(window, "connectToServer");
            // Rows from the earlier connection must not linger: only the new own player 0 is
            // listed.
            Until(() => Rows(window).SequenceEqual(new[] { "Player #0 <-- You" }), "the new own player alone in the list");
        }

        [Fact]
        public void AnEmptyOrALongConsoleMessageLeavesThePlayerRunning()
        {
            SocketServer server = this.StartServer();
            GameField window = this.ConnectPlayer();
            SendFromConsole(server, "");
            // After the empty console line, a normal move still arrives.
            Place(server, window, 0, 50, 50);

            // The player reads 1024 bytes at a time, so this move arrives cut after "coor 0 60".
            SendFromConsole(server, new string('x', 1014) + ";coor 0 60,70");
            // 1014 x's, the separator and "coor 0 60" add up to 1024 characters, so ",70" comes in
            // the next read and the player has to join the two parts.
            Until(() => Location(window, 0) == new Point(60, 70), "the move that arrived in two pieces");
        }
    }
}
