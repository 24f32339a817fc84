/*
 * Reads server-side messages: parseCoordinatesData splits an "x,y" pair into X and Y, and
 * parseCommand returns the first space-separated word. Every coordinate parse starts again from
 * zero.
 */
using System;
using System.Windows.Forms;

namespace Tag.Server
{
    class ParseServerData
    {
        private int x;
        private int y;

        public ParseServerData()
        {
            clearData();
        }

        private void clearData()
        {
            x = 0;
            y = 0;
        }

        public void parseCoordinatesData(String data)
        {
            clearData();

            string[] spliced = null;
            try
            {
                spliced = data.Split(',');
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wrong message: " + ex.Message);
            }
            // With fewer than two comma parts, e.g. "15", X and Y stay 0 from clearData; parts
            // after the second are ignored, and a non-numeric part becomes 0.
            if (spliced.Length >= 2)
            {
                int.TryParse(spliced[0], out x);
                int.TryParse(spliced[1], out y);
            }
        }

        public string parseCommand(string command)
        {
            string result = "";
            string[] spliced = null;
            spliced = command.Split(' ');
            if (spliced.Length >= 1)
            {
                // Split always yields at least one element, so "move 3,4" gives "move" and a
                // string without spaces comes back whole.
                result = spliced[0];
            }
            else
            {
                result = command;
            }
            return result;
        }

        public int X
        {
            get { return this.x; }
        }

        public int Y
        {
            get { return this.y; }
        }
    }
}
