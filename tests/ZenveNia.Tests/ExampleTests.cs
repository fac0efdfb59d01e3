/*
 * Runs the example form end to end: it enrolls the left index finger (position 6) with four
 * identical scans, then identifies a fifth scan and waits for the status label to name finger 6.
 */
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;
using ZenveNia.Example;
using Xunit;

namespace ZenveNia.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void TheExampleIdentifiesAnEnrolledFinger()
        {
            using (Host host = new Host())
            {
                ExampleForm form = new ExampleForm(new Reader(host.Folder));
                Control status = form.Controls.Find("status", false)[0];
                form.Show();
                try
                {
                    // Controls[0] is the enrollment control, the first control the form adds.
                    Host.Click((EnrollmentControl)form.Controls[0], new Point(91, 45));
                    for (int i = 0; i < 4; i++)
                        host.Touch(Host.Horizontal);
                    Host.PumpUntil(() => status.Text == "Finger 6 enrolled");

                    ((Button)form.Controls.Find("Identify", false)[0]).PerformClick();
                    // The cells of x * 8 + 2 sit 2 above the enrolled template's, under the
                    // example's threshold of 20, so gallery index 0 maps back to finger 6.
                    host.Touch((x, y) => x * 8 + 2);
                    Host.PumpUntil(() => status.Text == "Identified: finger 6");
                }
                finally
                {
                    form.Close();
                }
            }
        }
    }
}
