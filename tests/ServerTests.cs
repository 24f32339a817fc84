/*
 * Connects plain socket players to a server window opened through the launcher, then checks the
 * protocol lines the server sends, its client list and console, Stop and Start Listening, and the
 * round and match clocks. Player.Next skips and drops every message that doesn't start with the
 * given text, so each player's stream is read in the order the server is expected to send. The
 * last two tests wait for real clock ticks and run well over a minute.
 */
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
            // "chaser 0" has to arrive before the joined line, since Next drops what it skips.
            Assert.Equal("chaser 0", first.Next("chaser"));
            Assert.Matches(@"^joined 0 \d+,\d+$", first.Next("joined"));

            Player second = this.Join();
            string joined = second.Next("joined");
            Assert.Matches(@"^joined 1 \d+,\d+$", joined);
            // Token 2 of the joined line is "x,y", and the first player gets that same spot in its
            // connected line for player 1.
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
            // update makes the server resend player 0's connected line with its joined spot.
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

            // Adding 200 modulo 400 never gives other.X back, so chaser 0's move doesn't land on
            // piece 1 and tag it; an x of 120 becomes 320.
            string away = (other.X + 200) % 400 + "," + other.Y;
            first.Send("coor " + away);
            Assert.Equal("coor 0 " + away, second.Next("coor"));
            first.Send("setname Kim");
            // The pattern allows one or more spaces between the ID and the name.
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

            // Closing the chaser's socket makes the server announce the leave and hand the chase
            // to player 1.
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
            // Clear and the read happen in one Run, back to back on the UI thread.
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
            // The first player leaves, so the second chases when Stop Listening ends the game.
            Player first = this.Join();
            Player second = this.Join();
            // Waiting for "connected 1" makes sure the second player is in before the first one
            // leaves.
            Assert.NotNull(first.Next("connected 1"));
            first.Dispose();
            Assert.NotNull(second.Next("chaser 1"));
            Click(server, "buttonStopListen");
            Until(() => Rows(server).Length == 0, "an empty client list");
            // With listening stopped, nothing accepts on port 8000, so connecting throws.
            Assert.Throws<SocketException>(() => new Player());
            Click(server, "buttonStartListen");
            // After the restart, IDs count from 0 again and the first player to join chases.
            Assert.Equal("chaser 0", this.Join().Next("chaser"));

            Click(server, "buttonStopListen");
            Run(() => Field<TextBox>(server, "textBoxPort").Text = "");
            ClickLater(server, "buttonStartListen");
            Assert.Equal("Please enter a Port Number", MessageBoxText());
            Run(() => Field<TextBox>(server, "textBoxPort").Text = "x");
            ClickLater(server, "buttonStartListen");
            Assert.Equal("Input string was not in a correct format.", MessageBoxText());
            Assert.Throws<SocketException>(() => new Player());
        }

        [Fact]
        public void ATagPassesTheChaseToTheTaggedPlayerAndTheRoundClockRunsOnToTheMatchEnd()
        {
            this.StartServer();
            Player[] players = { this.Join(), this.Join(), this.Join() };
            Point[] spots = players.Select(player => Position(player.Next("joined"))).ToArray();

            // Two players that don't chase touch: that is no tag, and the move is passed on.
            players[2].Send("coor " + spots[1].X + "," + spots[1].Y);
            // Player 1 gets player 2's move onto player 1's own spot, which shows that no tag
            // happened.
            Assert.Equal("coor 2 " + spots[1].X + "," + spots[1].Y, players[1].Next("coor 2"));

            // 0 tags 1, then the chaser 1 tags 2, then 2 tags 1; each tag places everyone anew.
            int chaser = 0;
            // After the loop, tag holds the time of the last tag, and the round clock is measured
            // from there.
            DateTime tag = DateTime.Now;
            foreach (int tagged in new[] { 1, 2, 1 })
            {
                players[chaser].Send("coor " + spots[tagged].X + "," + spots[tagged].Y);
                tag = DateTime.Now;
                // Player 0 must get "coor 0", "coor 1" and "coor 2" in that order and before its
                // roundended, since Next drops every line it skips.
                spots = Enumerable.Range(0, 3).Select(id => Position(players[0].Next("coor " + id))).ToArray();
                foreach (Player player in players)
                {
                    // roundended names the chaser that made the tag, and chaser names the tagged
                    // player.
                    Assert.Equal("roundended " + chaser, player.Next("roundended"));
                    Assert.Equal("chaser " + tagged, player.Next("chaser"));
                }
                chaser = tagged;
            }

            // Three ticks of 30 s end a round, seven end the match.
            Assert.Equal("roundended", players[1].Next("roundended", 100));
            // Three ticks make 90 s after the last tag; the range allows slack on both sides.
            Assert.InRange((DateTime.Now - tag).TotalSeconds, 85, 100);
            // The match end can be up to 130 s away, so Next is given that long.
            Assert.Equal("matchended 0 1", players[1].Next("matchended", 130));
        }

        [Fact]
        public void AfterStopAndStartListeningOneRoundClockRuns()
        {
            SocketServer server = this.StartServer();
            Click(server, "buttonStopListen");
            Click(server, "buttonStartListen");
            DateTime start = DateTime.Now;

            Assert.Equal("roundended", this.Join().Next("roundended", 100));
            // The round must end 85 to 100 s after the restart, which matches three 30 s ticks of
            // one clock.
            Assert.InRange((DateTime.Now - start).TotalSeconds, 85, 100);
        }
    }
}
