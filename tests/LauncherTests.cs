/*
 * Opens the server and player windows through the launcher, then checks that a player window keeps
 * drawing moves after a touch ends the round.
 */
using System.Drawing;
using Tag.Game;
using Tag.Server;
using Xunit;

namespace Tag.Tests
{
    public class LauncherTests : Ui
    {
        [Fact]
        public void StartServerOpensAListeningServerAndStartClientAPlayerWindow()
        {
            SocketServer server = this.StartServer();
            Assert.Equal("Tag - Dedicated Server", Run(() => server.Text));
            Assert.Matches(@"^joined 0 \d+,\d+$", this.Join().Next("joined"));

            GameField window = this.OpenPlayer();
            Assert.True(Run(() => window.Visible));
        }

        [Fact]
        public void PlayerWindowGoesOnAfterTheRoundEndSound()
        {
            this.StartServer();
            GameField window = this.ConnectPlayer();
            Player other = this.Join();
            Point own = Location(window, 0);
            Location(window, 1);
            other.Send("coor " + own.X + "," + own.Y);
            // Piece 0 is the window's own piece, so the touch ends the round and the server sends
            // piece 0 a new spot.
            Point reset = Position(other.Next("coor 0"));
            Assert.NotNull(other.Next("roundended"));

            // Adding 200 modulo 400 never gives reset.X back, so piece 1 stays off piece 0's new
            // spot; an X of 300 becomes 100.
            Point away = new Point((reset.X + 200) % 400, reset.Y);
            other.Send("coor " + away.X + "," + away.Y);
            Until(() => Location(window, 1) == away, "the other piece to move after the round end");
        }
    }
}
