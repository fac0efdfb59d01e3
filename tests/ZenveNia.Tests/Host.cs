/*
 * Gives the tests a host form and a fresh temporary folder for a Reader to watch. It also gives
 * ways to act on them: writing grey test images as touches, clicking the enrollment control's
 * hands picture, answering modal boxes and pumping the message loop until a condition holds. Tests
 * wait for the controls' events through PumpUntil, which keeps the message loop turning. The
 * assembly attribute runs tests one at a time, since they share the cursor, the open forms and
 * Application's loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveNia.Tests
{
    /// <summary>Does what a host program and its user do: shows the controls, touches the reader, clicks.</summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// A unique name for each Host keeps runs apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "zenvenia-" + Guid.NewGuid().ToString("N"));
        public readonly Form Form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Width = 600, Height = 600 };
        private int m_scans;

        public Host()
        {
            Directory.CreateDirectory(Folder);
        }

        public T Show<T>(T control) where T : Control
        {
            Form.Controls.Add(control);
            Form.Show();
            Application.DoEvents();
            return control;
        }

        /// <summary>Puts a 32 x 32 image into the reader's folder, whole, as the next touch of the glass.</summary>
        public void Touch(Func<int, int, int> grey)
        {
            // The image is built outside the folder and moved in. The zero-padded counter (000,
            // 001, ...) keeps the reader's ordinal name order equal to touch order for up to 1000
            // touches.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bitmap = new Bitmap(32, 32))
            {
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                        bitmap.SetPixel(x, y, Color.FromArgb(grey(x, y), grey(x, y), grey(x, y)));
                bitmap.Save(file);
            }
            File.Move(file, Path.Combine(Folder, (m_scans++).ToString("D3") + ".png"));
        }

        public static int Horizontal(int x, int y) { return x * 8; }
        public static int Vertical(int x, int y) { return y * 8; }
        public static int Inverted(int x, int y) { return 255 - x * 8; }
        public static int Blank(int x, int y) { return 128; }

        /// <summary>Clicks the hands picture at a point of it, as the mouse would.</summary>
        public static void Click(EnrollmentControl control, Point point)
        {
            Control hands = control.Controls.Find("pbHands", true)[0];
            // OnClick is protected, so it is invoked by reflection. The cursor is moved to the
            // point first, because the click's EventArgs carry no position.
            Cursor.Position = hands.PointToScreen(point);
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hands, new object[] { EventArgs.Empty });
        }

        /// <summary>Answers the next message box with the given button once it shows.</summary>
        public void Answer(DialogResult answer)
        {
            // A Windows Forms timer ticks on the UI thread, also inside a modal loop. The first
            // modal form other than the host form gets the answer, and the timer is disposed so it
            // answers only once.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open != Form && open.Modal)
                    {
                        timer.Dispose();
                        open.DialogResult = answer;
                        return;
                    }
                }
            };
            timer.Start();
        }

        public static void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Gives up after 20 seconds, and the final assertion then fails the test.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            // The form is disposed first: deleting the folder while a capture still waits would
            // end that capture as a device failure rather than a cancel.
            Form.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
