using System;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Tag.Server;
using Xunit;

namespace Tag.Tests
{
    public class ServerTests : Ui
    {
        [Fact]
        public void JoiningPlayersAreAnnouncedAndListed()
        {
            SocketServer server = this.StartServer();
            Player first = this.Join();
            Assert.Equal("chaser 0", first.Next("chaser"));
            Assert.Matches(@"^joined 0 \d+,\d+$", first.Next("joined"));

            Player second = this.Join();
            string joined = second.Next("joined");
            Assert.Matches(@"^joined 1 \d+,\d+$", joined);
            Assert.Equal("connected 1 " + joined.Split(' ')[2], first.Next("connected"));
            Until(() => Rows(server).SequenceEqual(new[] { "0", "1" }), "both players in the client list");
        }

        [Fact]
        public void UpdateAnswersWithTheOtherPlayers()
        {
            this.StartServer();
            string joined = this.Join().Next("joined");
            Player second = this.Join();
            second.Send("update");
            Assert.Equal("connected 0 " + joined.Split(' ')[2], second.Next("connected"));
        }

        [Fact]
        public void MovesAndNamesReachTheOthers()
        {
            this.StartServer();
            Player first = this.Join();
            first.Next("joined");
            Player second = this.Join();
            Point other = Position(second.Next("joined"));

            string away = (other.X + 200) % 400 + "," + other.Y;
            first.Send("coor " + away);
            Assert.Equal("coor 0 " + away, second.Next("coor"));
            first.Send("setname Kim");
            Assert.Matches("^name 0 +Kim$", second.Next("name"));
        }

        [Fact]
        public void APlayerThatClosesItsConnectionLeaves()
        {
            SocketServer server = this.StartServer();
            Player chaser = this.Join();
            Assert.Equal("chaser 0", chaser.Next("chaser"));
            Player other = this.Join();
            Until(() => Rows(server).Length == 2, "both players in the client list");

            chaser.Dispose();
            Assert.Equal("disconnected 0", other.Next("disconnected"));
            Assert.Equal("chaser 1", other.Next("chaser"));
            Until(() => Rows(server).SequenceEqual(new[] { "1" }), "the client list without the leaver");
        }

        [Fact]
        public void ConsoleSendReachesEveryPlayerAndClearEmptiesIt()
        {
            SocketServer server = this.StartServer();
            Player first = this.Join();
            first.Next("joined");
            Player second = this.Join();
            second.Next("joined");

            SendFromConsole(server, "hello all");
            Assert.Equal("hello all", first.Next("hello"));
            Assert.Equal("hello all", second.Next("hello"));
            Assert.Contains("hello all", Text(server, "richTextBoxReceivedMsg"));
            Assert.Equal("", Run(() =>
            {
                Field<Button>(server, "btnClear").PerformClick();
                return Field<RichTextBox>(server, "richTextBoxReceivedMsg").Text;
            }));
        }

        [Fact]
        public void StopListeningRefusesPlayersUntilStartListening()
        {
            SocketServer server = this.StartServer();
            Click(server, "buttonStopListen");
            Assert.Throws<SocketException>(() => new Player());
            Click(server, "buttonStartListen");
            Assert.NotNull(this.Join().Next("joined"));

            Click(server, "buttonStopListen");
            Run(() => Field<TextBox>(server, "textBoxPort").Text = "");
            ClickLater(server, "buttonStartListen");
            Assert.Equal("Please enter a Port Number", MessageBoxText());
            Assert.Throws<SocketException>(() => new Player());
        }

        [Fact]
        public void AfterATagTheRoundClockRunsOnToTheMatchEnd()
        {
            this.StartServer();
            Player chaser = this.Join();
            chaser.Next("joined");
            Player tagged = this.Join();
            Point spot = Position(tagged.Next("joined"));

            chaser.Send("coor " + spot.X + "," + spot.Y);
            DateTime tag = DateTime.Now;
            foreach (Player player in new[] { chaser, tagged })
            {
                Assert.NotNull(player.Next("coor 0"));
                Assert.NotNull(player.Next("coor 1"));
                Assert.Equal("roundended 0", player.Next("roundended"));
                Assert.Matches("^chaser [01]$", player.Next("chaser"));
            }

            // Three ticks of 30 s end a round, seven end the match.
            Assert.Equal("roundended", tagged.Next("roundended", 100));
            Assert.InRange((DateTime.Now - tag).TotalSeconds, 85, 100);
            Assert.Equal("matchended 0 1", tagged.Next("matchended", 130));
        }

        [Fact]
        public void AfterStopAndStartListeningOneRoundClockRuns()
        {
            SocketServer server = this.StartServer();
            Click(server, "buttonStopListen");
            Click(server, "buttonStartListen");
            DateTime start = DateTime.Now;

            Assert.Equal("roundended", this.Join().Next("roundended", 100));
            Assert.InRange((DateTime.Now - start).TotalSeconds, 85, 100);
        }
    }
}
