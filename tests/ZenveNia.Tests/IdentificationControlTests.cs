/*
 * Tests the IdentificationControl against a two-template gallery made from a horizontal and a
 * vertical ramp, each scanned through a Reader and turned into an Fmd as a host would. Results
 * raised by OnIdentify are collected in order. The cases cover identifying three touches, refusing
 * a second start, restarting after a stop, a missing reader and switching culture.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DPUruNet;
using Xunit;

namespace ZenveNia.Tests
{
    public class IdentificationControlTests
    {
        readonly List<IdentifyResult> results = new List<IdentifyResult>();

        /// <summary>Templates made as a host makes them: two scans of the reader turned into Fmds.</summary>
        static List<Fmd> Gallery(Host host, Reader reader)
        {
            host.Touch(Host.Horizontal);
            host.Touch(Host.Vertical);
            List<Fmd> gallery = new List<Fmd>();
            // Both files are already in the folder, so each Capture returns at once despite the
            // unbounded timeout.
            reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            for (int i = 0; i < 2; i++)
                gallery.Add(FeatureExtraction.CreateFmdFromFid(reader.Capture(Constants.Formats.Fid.ANSI, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, int.MaxValue, 500).Data, Constants.Formats.Fmd.ANSI).Data);
            // A Reader remembers the files it has taken even after Dispose, so when the same
            // reader is given to the control it skips these two gallery scans.
            reader.Dispose();
            return gallery;
        }

        IdentificationControl Show(Host host, Reader reader, Reader galleryReader)
        {
            IdentificationControl control = host.Show(new IdentificationControl(reader, Gallery(host, galleryReader), 10, 0, Constants.CapturePriority.DP_PRIORITY_COOPERATIVE));
            control.OnIdentify += (c, result) => results.Add(result);
            return control;
        }

        [Fact]
        public void ScansAreIdentifiedAgainstTheTemplatesUntilStopped()
        {
            using (Host host = new Host())
            {
                Reader reader = new Reader(host.Folder);
                IdentificationControl control = Show(host, reader, reader);
                Assert.True(control.StartIdentification());
                // A second start while identification is running returns false.
                Assert.False(control.StartIdentification());

                // y * 8 + 2 differs from the Vertical template by 2 per cell, under the threshold
                // of 10, so index 1 matches. The inverted ramp matches neither template, and the
                // blank image reads as no finger, for which the control is expected to report
                // DP_NO_DATA.
                host.Touch((x, y) => y * 8 + 2);
                host.Touch(Host.Inverted);
                host.Touch(Host.Blank);
                Host.PumpUntil(() => results.Count == 3);

                Assert.Equal(new[] { 1 }, results[0].Indexes);
                Assert.Empty(results[1].Indexes);
                Assert.Equal(Constants.ResultCode.DP_NO_DATA, results[2].ResultCode);

                Assert.Equal(Constants.ResultCode.DP_SUCCESS, control.StopIdentification());
                Assert.True(control.StartIdentification());
                control.StopIdentification();
            }
        }

        [Fact]
        public void AMissingReaderDoesNotStart()
        {
            using (Host host = new Host())
            {
                // Only the control's reader points at a missing folder; the gallery still comes
                // from the real one.
                IdentificationControl control = Show(host, new Reader(host.Folder + "-missing"), new Reader(host.Folder));
                Assert.False(control.StartIdentification());
            }
        }

        [Fact]
        public void CultureInfoReloadsTheTextAndRejectsAnUnknownName()
        {
            using (Host host = new Host())
            {
                Reader reader = new Reader(host.Folder);
                IdentificationControl control = Show(host, reader, reader);
                Control introduction = control.Controls.Find("lblIntroduction", true)[0];
                introduction.Text = string.Empty;
                // The label is cleared first, so the assertion shows that setting CultureInfo
                // rewrites it; the text expected for de-DE is the English one.
                control.CultureInfo = "de-DE";
                Assert.Equal("To verify your identity, touch fingerprint reader with any enrolled finger.", introduction.Text);

                Assert.ThrowsAny<System.Globalization.CultureNotFoundException>(() => control.CultureInfo = "no-such-culture-name");
            }
        }
    }
}
