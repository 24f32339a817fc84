/*
 * Turns space-separated text commands into values that callers read back through the properties.
 * Each parse method fills only the fields its command carries, such as PlayerID, X and Y, Bericht
 * or PlayerScore. It leaves the rest as an earlier call set them, so one instance carries state
 * from call to call. Callers read the properties right after the matching parse call. Coordinates
 * arrive as a comma pair in the third token.
 */
using System;
using System.Collections.Generic;

namespace Tag
{
    class ParseGameData
    {
        private int x;
        private int y;
        private int playerID;

        private int playerScore;

        public int PlayerScore
        {
            get { return playerScore; }
            set { this.playerScore = value; }
        }

        private string bericht;

        public string Bericht
        {
            get { return bericht; }
            set { this.bericht = value; }
        }

        public int PlayerID
        {
            get { return playerID; }
            set { this.playerID = value; }
        }

        public int Y
        {
            get { return y; }
            set { this.y = value; }
        }

        public int X
        {
            get { return x; }
            set { this.x = value; }
        }

        /// <summary>
        /// PlayerScore becomes int.MinValue rather than 0, so it differs from a parsed zero score;
        /// Bericht is left unchanged.
        /// </summary>
        public void resetValues()
        {
            this.playerID = 0;
            this.x = 0;
            this.y = 0;
            this.PlayerScore = int.MinValue;
        }

        /// <summary>
        /// Returns the first space-separated token, e.g. "coor 2 15,30" gives "coor". An empty
        /// command gives "".
        /// </summary>
        public string parseCommand(string command) 
        {
            string result = "";
            string[] spliced = null;
            spliced = command.Split(' ');
            if (spliced.Length >= 1)
            {
                result = spliced[0];
            }
            else if (command.Length > 3)
            {
                result = command.Remove(command.Length - 3, 3);
            }

            return result;
        }

        /// <summary>
        /// Expects "cmd id x,y", e.g. "coor 2 15,30" gives PlayerID 2, X 15, Y 30. A missing
        /// token throws and is caught, which resets all values. A non-numeric token becomes 0
        /// without throwing.
        /// </summary>
        public void parseCoordinatesCommand(string command) 
        {
            string[] splicedTemp = null;
            string[] splicedTemp2 = null;

            try
            {
                splicedTemp = command.Split(' ');
                int.TryParse(splicedTemp[1], out playerID);
                splicedTemp2 = splicedTemp[2].Split(',');
                int.TryParse(splicedTemp2[0], out this.x);
                int.TryParse(splicedTemp2[1], out this.y);
            }
            catch (Exception)
            {
                resetValues();
            }
        }

        /// <summary>
        /// Same "cmd id x,y" format and handling as parseCoordinatesCommand, including the reset of
        /// all values when a token is missing.
        /// </summary>
        public void parseConnectedCommand(string command)
        {
            string[] splicedTemp = null;
            string[] splicedTemp2 = null;
            try
            {

                splicedTemp = command.Split(' ');
                int.TryParse(splicedTemp[1], out playerID);
                splicedTemp2 = splicedTemp[2].Split(',');
                int.TryParse(splicedTemp2[0], out this.x);
                int.TryParse(splicedTemp2[1], out this.y);
            } catch (Exception) {
                resetValues();
            }
        }

        /// <summary>
        /// Keeps only the second token, so "say hello world" sets Bericht to "hello"; a command
        /// with no space makes the index throw to the caller.
        /// </summary>
        public void parseSayCommand(string command) 
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            this.bericht = splicedTemp[1];
        }

        /// <summary>
        /// Expects "cmd id text", e.g. "pm 3 hi" gives PlayerID 3 and Bericht "hi"; words after the
        /// third token are dropped and fewer than three tokens throw.
        /// </summary>
        public void parsePmCommand(string command) 
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            int.TryParse(splicedTemp[1], out playerID);
            this.bericht = splicedTemp[2];
        }

        public void parseUpdateCommand(string command) 
        {

        }

        /// <summary>
        /// Reads only the player id from the second token, e.g. "kick 4" gives PlayerID 4; a
        /// non-numeric id becomes 0 and a missing one throws.
        /// </summary>
        public void parseKickCommand(string command) 
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            int.TryParse(splicedTemp[1], out playerID);            
        }

        /// <summary>
        /// Unlike the coordinate and connected parsers, a missing token is swallowed without a
        /// reset. Fields parsed before the failure keep their new values and the rest keep older
        /// ones.
        /// </summary>
        public void parseJoinedCommand(string command) 
        {
            string[] splicedTemp = null;
            string[] splicedTemp2 = null;
            try
            {
                splicedTemp = command.Split(' ');
                int.TryParse(splicedTemp[1], out playerID);
                splicedTemp2 = splicedTemp[2].Split(',');
                int.TryParse(splicedTemp2[0], out this.x);
                int.TryParse(splicedTemp2[1], out this.y);
            } 
            catch (Exception) { }
        }

        public void parseBanCommand(string command) 
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            int.TryParse(splicedTemp[1], out playerID);
        }

        public void parseDisconnectedCommand(string command) 
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            int.TryParse(splicedTemp[1], out playerID);
        }

        /// <summary>
        /// Resets first, so fewer than three tokens leave PlayerID 0 and PlayerScore int.MinValue;
        /// "matchend 2 40" gives PlayerID 2 and PlayerScore 40.
        /// </summary>
        public void parseMatchendCommand(string command)
        {
            resetValues();

            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            if (splicedTemp.Length >= 3)
            {
                int.TryParse(splicedTemp[1], out playerID);
                int.TryParse(splicedTemp[2], out playerScore);
            }
        }

        /// <summary>
        /// Same single-id form as the kick, ban and disconnected parsers.
        /// </summary>
        public void parseChaserCommand(string command)
        {
            string[] splicedTemp = null;

            splicedTemp = command.Split(' ');
            int.TryParse(splicedTemp[1], out playerID);
        }
    }
}
