/*
 * Plays a collision wave file through the Windows multimedia PlaySound function. The file is
 * looked up in a wav folder under the process's current working directory.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;


namespace Tag.Game
{
    class Sound
    {
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern bool PlaySound(string pszSound, IntPtr hMod, SoundFlags sf);

        [Flags]
        public enum SoundFlags : int
        {
            SND_SYNC = 0,
            SND_ASYNC = 1,
            SND_NODEFAULT = 2,
            SND_MEMORY = 4,
            SND_LOOP = 8,
            SND_NOSTOP = 16,
            SND_NOWAIT = 8192,
            SND_ALIAS = 65536,
            SND_ALIAS_ID = 1114112,
            SND_FILENAME = 131072,
            SND_RESOURCE = 262148,
        }

        public void playCollisionSound()
        {
            // This is the working directory at call time, not the executable's folder, so the
            // lookup depends on where the process was started.
            string filePath = Directory.GetCurrentDirectory();
            // SND_FILENAME treats the string as a file path and SND_ASYNC returns at once while
            // the sound plays; a false return shows a message box.
            if (!PlaySound(filePath + "/wav/collision.wav", IntPtr.Zero, SoundFlags.SND_FILENAME | SoundFlags.SND_ASYNC))
            {
                MessageBox.Show("Error Geluid");
            }
        }
    }
}
