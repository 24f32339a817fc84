/*
 * Holds the server's state for one connected player: its socket, name, number, score and position.
 * The number is fixed by the constructor and has no setter, while the position, score, name and
 * socket can change. The score starts at 0 and moves one point at a time through scoreUp and
 * scoreDown, or it can be set directly.
 */
using System.Net.Sockets;

namespace Tag.Server
{
    class PlayerData
    {
        // Socket data
        private Socket socket;
        /// <summary>
        /// Stays null until Name is set, since the constructor does not take a name.
        /// </summary>
        private string name;
        private int number;
        private int score;
        private int x;
        private int y;

        public int Score
        {
            get
            {
                return this.score;
            }
            set
            {
                this.score = value;
            }
        }


        public PlayerData(Socket socket, int number, int x, int y)
        {
            this.socket = socket;
            this.number = number;
            this.x = x;
            this.y = y;
            this.score = 0;
        }

        public void scoreUp()
        {
            this.score++;
        }

        /// <summary>
        /// Has no lower bound, so the score can fall below 0.
        /// </summary>
        public void scoreDown()
        {
            this.score--;
        }

        public Socket Socket
        {
            get
            {
                return this.socket;
            }
            set
            {
                this.socket = value;
            }
        }

        public int X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        /// <summary>
        /// Set only by the constructor, so it stays the same for the object's whole lifetime.
        /// </summary>
        public int Number
        {
            get
            {
                return this.number;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

    }
}
