/*
 * Drives an EnrollmentControl the way a user would: clicks on its hands picture pick a finger, and
 * image files dropped into the reader folder stand for touches. Every event the control raises is
 * written into one list as a short string, so a whole run can be compared in order. The cases
 * cover a successful enrollment, a set of scans too far apart, canceling, an unreadable file, a
 * missing reader, the limits on which fingers can start, deleting and switching culture.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;
using Xunit;

namespace ZenveNia.Tests
{
    public class EnrollmentControlTests
    {
        // Points of pbHands inside the right index finger (bit 1) and the left index finger (bit 6).
        static readonly Point RightIndex = new Point(176, 45);
        static readonly Point LeftIndex = new Point(91, 45);

        /// <summary>
        /// xUnit builds a new instance for each test, so this list starts empty every time.
        /// </summary>
        readonly List<string> events = new List<string>();

        EnrollmentControl Show(Host host, Reader reader)
        {
            EnrollmentControl control = host.Show(new EnrollmentControl(reader, Constants.CapturePriority.DP_PRIORITY_COOPERATIVE));
            control.OnStartEnroll += (c, result, finger) => events.Add("start " + finger);
            control.OnCaptured += (c, capture, finger) => events.Add("captured " + capture.Quality);
            control.OnEnroll += (c, enrollment, finger) => events.Add("enroll " + finger + " " + (enrollment.Data != null));
            control.OnCancel += (c, result, finger) => events.Add("cancel " + finger);
            control.OnDelete += (c, result, finger) => events.Add("delete " + finger);
            return control;
        }

        [Fact]
        public void ClickEnrollsTheFingerFromFourLikeScansAndPassesOverAnEmptyOne()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                Host.Click(control, RightIndex);
                Assert.Equal(new[] { "start 1" }, events);

                // Each image is 32 x 32 and the grid is 8 x 8, so a cell averages 4 x 4 pixels.
                // For x * 8, column c averages 32c + 12; x * 8 + 3 gives 32c + 15, a mean
                // difference of 3, and x * 8 + 1 differs by 1. The blank image is one colour, so
                // it is captured as NoFinger and not counted.
                host.Touch(Host.Horizontal);
                host.Touch(Host.Blank);
                host.Touch((x, y) => x * 8 + 3);
                host.Touch((x, y) => x * 8 + 1);
                // For x * 7, each cell averages 28c + 10 (integer division of 28c + 10.5). The
                // differences are 2, 6, ... 30 across the eight columns, a mean of 16, still
                // within the tolerance of 20.
                host.Touch((x, y) => x * 7);
                // One start, five captures and one enroll make seven events.
                Host.PumpUntil(() => events.Count == 7);

                string good = "captured " + Constants.CaptureQuality.Good, none = "captured " + Constants.CaptureQuality.NoFinger;
                Assert.Equal(new[] { "start 1", good, none, good, good, good, "enroll 1 True" }, events);
                Assert.Equal(1 << 1, control.EnrolledFingerMask);
            }
        }

        [Fact]
        public void UnlikeScansEndTheEnrollmentUnsuccessfully()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                Host.Click(control, RightIndex);
                // Queued before the scans, so any modal box shown during the run is closed with OK
                // and does not block the test.
                host.Answer(DialogResult.OK);
                host.Touch(Host.Horizontal);
                // Against Horizontal, the inverted image differs by |231 - 64c| in column c: 231,
                // 167, 103, 39, 25, 89, 153, 217, a mean of 128. That is far over 20, so the set
                // is invalid after two scans.
                host.Touch(Host.Inverted);
                Host.PumpUntil(() => events.Contains("cancel 1"));

                Assert.Equal(0, control.EnrolledFingerMask);
            }
        }

        [Fact]
        public void CancelEndsAWaitingCaptureSoAnotherFingerCanStart()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                Host.Click(control, RightIndex);
                // Waits for the start event, so the capture is already waiting on the empty folder
                // when Cancel comes.
                Host.PumpUntil(() => events.Count == 1);

                Assert.Equal(Constants.ResultCode.DP_SUCCESS, control.Cancel());
                Host.Click(control, LeftIndex);
                control.Cancel();

                // No events are pumped between the clicks and the cancels, so each cancel event is
                // expected to be raised before Cancel returns.
                Assert.Equal(new[] { "start 1", "cancel 1", "start 6", "cancel 6" }, events);
            }
        }

        [Fact]
        public void AFileThatIsNoImageEndsTheEnrollmentWithACaptureError()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                Host.Click(control, RightIndex);
                // The file has a .png name but text content, so the reader's Bitmap load throws
                // and the capture comes back as a failure with quality Canceled.
                System.IO.File.WriteAllText(System.IO.Path.Combine(host.Folder, "scan.png"), "no image");
                Host.PumpUntil(() => events.Count == 2);

                Assert.Equal("captured " + Constants.CaptureQuality.Canceled, events[1]);
                Assert.True(control.Controls.Find("lblMessage", true)[0].Visible);
                // The thread has ended: the next click starts again.
                Host.PumpUntil(() => { Host.Click(control, RightIndex); return events.Count == 3; });
                control.Cancel();
            }
        }

        [Fact]
        public void AMissingReaderStartsNoEnrollmentAndAsksForOne()
        {
            using (Host host = new Host())
            {
                // A folder that does not exist makes Reader.Open report a device failure.
                EnrollmentControl control = Show(host, new Reader(host.Folder + "-missing"));
                Host.Click(control, RightIndex);

                Assert.Empty(events);
                Assert.True(control.Controls.Find("lblMessage", true)[0].Visible);
                Assert.Equal("Please connect a fingerprint reader.", control.Controls.Find("lblMessage", true)[0].Text);
            }
        }

        [Fact]
        public void MaxEnrollFingerCountAndDisabledFingerMaskStopAClick()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                // A count of 0 lets no finger start. Bit 1 of DisabledFingerMask then blocks the
                // right index finger alone, which the left index click (finger 6) confirms.
                control.MaxEnrollFingerCount = 0;
                Host.Click(control, RightIndex);
                control.MaxEnrollFingerCount = 10;
                control.DisabledFingerMask = 1 << 1;
                Host.Click(control, RightIndex);
                Assert.Empty(events);

                Host.Click(control, LeftIndex);
                control.Cancel();
                Assert.Equal(new[] { "start 6", "cancel 6" }, events);
            }
        }

        [Fact]
        public void ClickOnAnEnrolledFingerDeletesItOnceConfirmed()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                // Both fingers are already enrolled, so clicks on them lead to deletion. The No
                // answer keeps finger 1 and the Yes answer removes finger 6, leaving only bit 1.
                control.EnrolledFingerMask = (1 << 1) | (1 << 6);
                host.Answer(DialogResult.No);
                Host.Click(control, RightIndex);
                host.Answer(DialogResult.Yes);
                Host.Click(control, LeftIndex);

                Assert.Equal(new[] { "delete 6" }, events);
                Assert.Equal(1 << 1, control.EnrolledFingerMask);
            }
        }

        [Fact]
        public void CultureInfoReloadsTheTextsAndRejectsAnUnknownName()
        {
            using (Host host = new Host())
            {
                EnrollmentControl control = Show(host, new Reader(host.Folder));
                Control title = control.Controls.Find("lblTitle2", true)[0];
                // The label is cleared first, so the assertion shows that setting CultureInfo
                // writes the text back; the text expected for fr-FR is the English one.
                title.Text = string.Empty;
                control.CultureInfo = "fr-FR";
                Assert.Equal("Enrollment - Fingerprint Recognition", title.Text);

                Assert.ThrowsAny<System.Globalization.CultureNotFoundException>(() => control.CultureInfo = "no-such-culture-name");
            }
        }
    }
}
