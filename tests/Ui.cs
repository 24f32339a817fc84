using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Tag.Game;
using Tag.Server;
using Xunit;

// All tests share port 8000 and the one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tag.Tests
{
    /// <summary>
    /// Runs the program's windows on one UI thread, as Program.Main does, and works them as a
    /// user would: by clicking their buttons and reading what they show. Each test closes the
    /// windows it opened.
    /// </summary>
    public abstract class Ui : IDisposable
    {
        private static Control uiThread;
        private Main launcher;
        private List<Player> players = new List<Player>();

        static Ui()
        {
            // A control touched from a socket thread throws, so the test that reaches it fails.
            Control.CheckForIllegalCrossThreadCalls = true;
            // Set through a local: the new thread may not touch this class before its initializer ends.
            Control control = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            uiThread = control;
        }

        public static T Run<T>(Func<T> work)
        {
            return (T)uiThread.Invoke(work);
        }

        public static void Run(Action work)
        {
            uiThread.Invoke(work);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Click(Form form, string button)
        {
            Run(() => Field<Button>(form, button).PerformClick());
        }

        /// <summary>
        /// Clicks without waiting, for a click that opens a message box.
        /// </summary>
        public static void ClickLater(Form form, string button)
        {
            uiThread.BeginInvoke(new Action(() => Field<Button>(form, button).PerformClick()));
        }

        public static string Text(Form form, string control)
        {
            return Run(() => Field<Control>(form, control).Text);
        }

        public static void Until(Func<bool> condition, string what, double seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Opens the launcher, as Program.Main does, and clicks one of its buttons; returns the
        /// window that the click opened.
        /// </summary>
        public T Launch<T>(string button) where T : Form
        {
            if (this.launcher == null || Run(() => this.launcher.IsDisposed))
            {
                this.launcher = Run(() => { Main main = new Main(); main.Show(); return main; });
            }
            Click(this.launcher, button);
            return Run(() => Application.OpenForms.OfType<T>().Last());
        }

        public SocketServer StartServer()
        {
            return this.Launch<SocketServer>("startServer");
        }

        /// <summary>
        /// A plain socket player; it stays connected until the test's windows are closed.
        /// </summary>
        public Player Join()
        {
            Player player = new Player();
            this.players.Add(player);
            return player;
        }

        public GameField OpenPlayer()
        {
            return this.Launch<GameField>("startClient");
        }

        /// <summary>
        /// Clicks Connect and waits until the window lists its own player.
        /// </summary>
        public GameField ConnectPlayer()
        {
            GameField player = this.OpenPlayer();
            Click(player, "connectToServer");
            Until(() => Rows(player).Any(row => row.EndsWith(" <-- You")), "the own player in the list");
            return player;
        }

        public static string[] Rows(Form form)
        {
            return Run(() => Field<ListBox>(form, form is GameField ? "playerList" : "listBoxClientList").Items.Cast<object>().Select(row => row.ToString()).ToArray());
        }

        /// <summary>
        /// The pieces that the window shows, by player ID.
        /// </summary>
        internal static Dictionary<int, Pion> Pieces(GameField player)
        {
            return Run(() => Field<List<Pion>>(player, "Pions").Where(pion => pion != null).ToDictionary(pion => pion.PlayerID));
        }

        /// <summary>
        /// Where the window shows the piece, once it shows it.
        /// </summary>
        public static Point Location(GameField player, int playerID)
        {
            Until(() => Pieces(player).ContainsKey(playerID), "piece " + playerID);
            return Run(() => Pieces(player)[playerID].Location);
        }

        public static Color Colour(Image image)
        {
            return ((Bitmap)image).GetPixel(8, 8);
        }

        public static Color Colour(GameField player, int playerID)
        {
            return Run(() => Colour(Pieces(player)[playerID].Image));
        }

        /// <summary>
        /// Types a key into the play area, as the keyboard does.
        /// </summary>
        public static void Press(GameField player, Keys key)
        {
            Run(() => typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Field<Panel>(player, "playArea"), new object[] { new PreviewKeyDownEventArgs(key) }));
        }

        /// <summary>
        /// Types without waiting, for a key that opens a message box.
        /// </summary>
        public static void PressLater(GameField player, Keys key)
        {
            uiThread.BeginInvoke(new Action(() => Press(player, key)));
        }

        /// <summary>
        /// Types a line into the server console and clicks Send.
        /// </summary>
        public static void SendFromConsole(SocketServer server, string line)
        {
            Run(() => Field<RichTextBox>(server, "richTextBoxSendMsg").Text = line);
            Click(server, "buttonSendMsg");
        }

        /// <summary>
        /// The text of the message box that opens within the time, which is then closed; null
        /// when none opens.
        /// </summary>
        public static string MessageBoxText(double seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    string text = Field<string>(box, "msgbox_text");
                    // Every box here belongs to the windows' thread: from there it needs no Invoke.
                    Assert.False(Run(() => box.InvokeRequired));
                    Run(() => box.Close());
                    return text;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public static Point Position(string message)
        {
            string[] xy = message.Split(' ').Last().Split(',');
            return new Point(int.Parse(xy[0]), int.Parse(xy[1]));
        }

        public void Dispose()
        {
            Run(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is SocketServer && Field<Button>(form, "buttonStopListen").Enabled)
                    {
                        Field<Button>(form, "buttonStopListen").PerformClick();
                    }
                    if (form is SocketServer)
                    {
                        Field<Button>(form, "buttonClose").PerformClick();
                    }
                    else if (!form.IsDisposed)
                    {
                        form.Close();
                    }
                }
            });
            this.players.ForEach(player => player.Dispose());
        }
    }

    /// <summary>
    /// A player that speaks the protocol over a plain socket to 127.0.0.1:8000.
    /// </summary>
    public class Player : IDisposable
    {
        private Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private string pending = "";

        public Player()
        {
            this.socket.Connect("127.0.0.1", 8000);
        }

        public void Send(string message)
        {
            this.socket.Send(Encoding.ASCII.GetBytes(message + ";"));
        }

        /// <summary>
        /// The next message that starts with start, after skipping the others; null when none
        /// comes within the time.
        /// </summary>
        public string Next(string start, double seconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                int cut;
                while ((cut = this.pending.IndexOf(';')) >= 0)
                {
                    string message = this.pending.Substring(0, cut);
                    this.pending = this.pending.Substring(cut + 1);
                    if (message.StartsWith(start))
                    {
                        return message;
                    }
                }
                int left = (int)(end - DateTime.Now).TotalMilliseconds;
                byte[] buffer = new byte[1024];
                int received = 0;
                if (left > 0)
                {
                    this.socket.ReceiveTimeout = left;
                    try
                    {
                        received = this.socket.Receive(buffer);
                    }
                    catch (SocketException)
                    {
                    }
                }
                if (received == 0)
                {
                    return null;
                }
                this.pending += Encoding.ASCII.GetString(buffer, 0, received);
            }
        }

        public void Dispose()
        {
            this.socket.Close();
        }
    }
}
