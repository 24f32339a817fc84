/*
 * Feeds protocol lines straight into the player's and the server's parsers, then reads back the
 * public fields they fill, including what each parser leaves behind when a line is short.
 */
using Tag.Server;
using Xunit;

namespace Tag.Tests
{
    public class ParseTests
    {
        [Fact]
        public void PlayerReadsEachMessageIntoItsFields()
        {
            ParseGameData parse = new ParseGameData();
            // parseCommand returns only the word before the first space.
            Assert.Equal("coor", parse.parseCommand("coor 2 15,30"));
            parse.parseCoordinatesCommand("coor 2 15,30");
            Assert.Equal(new[] { 2, 15, 30 }, new[] { parse.PlayerID, parse.X, parse.Y });
            parse.parseConnectedCommand("connected 3 40,50");
            Assert.Equal(new[] { 3, 40, 50 }, new[] { parse.PlayerID, parse.X, parse.Y });
            parse.parseJoinedCommand("joined 4 60,70");
            Assert.Equal(new[] { 4, 60, 70 }, new[] { parse.PlayerID, parse.X, parse.Y });
            parse.parseDisconnectedCommand("disconnected 5");
            Assert.Equal(5, parse.PlayerID);
            parse.parseChaserCommand("chaser 6");
            Assert.Equal(6, parse.PlayerID);
            parse.parseMatchendCommand("matchended 7 8");
            Assert.Equal(new[] { 7, 8 }, new[] { parse.PlayerID, parse.PlayerScore });
        }

        [Fact]
        public void PlayerResetsOrKeepsTheFieldsWhenATokenIsMissing()
        {
            ParseGameData parse = new ParseGameData();
            parse.parseCoordinatesCommand("coor 2 15,30");
            // A coor line without its coordinates clears all three fields, even the ID it does
            // carry.
            parse.parseCoordinatesCommand("coor 2");
            Assert.Equal(new[] { 0, 0, 0 }, new[] { parse.PlayerID, parse.X, parse.Y });
            parse.parseConnectedCommand("connected 3 40,50");
            // "40" without a comma counts as missing too and clears the fields the same way.
            parse.parseConnectedCommand("connected 3 40");
            Assert.Equal(new[] { 0, 0, 0 }, new[] { parse.PlayerID, parse.X, parse.Y });

            parse.parseJoinedCommand("joined 4 60,70");
            // joined works differently: the new ID 5 is kept, while X and Y stay 60 and 70 from
            // the line before.
            parse.parseJoinedCommand("joined 5");
            Assert.Equal(new[] { 5, 60, 70 }, new[] { parse.PlayerID, parse.X, parse.Y });

            parse.parseMatchendCommand("matchended 7 8");
            parse.parseMatchendCommand("matchended");
            // A bare matchended sets PlayerID to 0 but PlayerScore to int.MinValue, not 0.
            Assert.Equal(new[] { 0, int.MinValue }, new[] { parse.PlayerID, parse.PlayerScore });
        }

        [Fact]
        public void ServerReadsCoordinatesOrZeroWhenAPartIsMissing()
        {
            ParseServerData parse = new ParseServerData();
            // The leading space is accepted, so " 12,40" reads as 12 and 40.
            parse.parseCoordinatesData(" 12,40");
            Assert.Equal(new[] { 12, 40 }, new[] { parse.X, parse.Y });
            // Without a comma both coordinates fall back to 0.
            parse.parseCoordinatesData("12");
            Assert.Equal(new[] { 0, 0 }, new[] { parse.X, parse.Y });
        }
    }
}
