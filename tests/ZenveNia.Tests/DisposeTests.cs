/*
 * Checks that disposing the host form, which happens when the using block ends, stops the worker
 * threads of both controls while each waits on an empty reader folder. It also checks that the
 * enrollment reports its cancellation exactly once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using DPUruNet;
using Xunit;

namespace ZenveNia.Tests
{
    public class DisposeTests
    {
        static Thread Worker(object control)
        {
            // The thread is not exposed, so the control's private m_Thread field is read by
            // reflection.
            return (Thread)control.GetType().GetField("m_Thread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
        }

        [Fact]
        public void ClosingTheFormEndsBothCaptureThreads()
        {
            Thread enrollment, identification;
            int cancels = 0;
            using (Host host = new Host())
            {
                EnrollmentControl enroll = host.Show(new EnrollmentControl(new Reader(host.Folder), Constants.CapturePriority.DP_PRIORITY_COOPERATIVE));
                enroll.OnCancel += delegate { cancels++; };
                IdentificationControl identify = host.Show(new IdentificationControl(new Reader(host.Folder), new List<Fmd>(), 10, 0, Constants.CapturePriority.DP_PRIORITY_COOPERATIVE));
                Host.Click(enroll, new Point(176, 45));
                Assert.True(identify.StartIdentification());
                enrollment = Worker(enroll);
                identification = Worker(identify);
            }

            // These checks run right after disposal with no waiting, so disposal itself must have
            // ended both threads.
            Assert.False(enrollment.IsAlive);
            Assert.False(identification.IsAlive);
            Assert.Equal(1, cancels);
        }
    }
}
