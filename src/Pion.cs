/*
 * Extends PictureBox with a settable integer player ID.
 */
using System.Windows.Forms;

namespace Tag
{
class Pion : PictureBox
{
    private int playerID;

    public int PlayerID
    {
        get { return playerID; }
        set { playerID = value; }
    }
}
}
