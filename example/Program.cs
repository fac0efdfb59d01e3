/*
 * Runs a Windows Forms window that places an EnrollmentControl and an IdentificationControl over
 * one Reader. That reader's folder is the first command-line argument, or "reader" if there is
 * none. Each finger the enrollment control enrolls is stored under its position, and a delete
 * removes it again. The Identify button cancels any enrollment, hands the stored templates to the
 * identification control in ascending finger order and records that same order, so the gallery
 * indexes in a result can be turned back into finger positions. Stop ends identification and frees
 * the enrollment control, and a label at the bottom reports each step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DPUruNet;

namespace ZenveNia.Example
{
    /// <summary>
    /// A short host of both controls: it hands them one reader, keeps the enrolled templates by
    /// finger position and identifies against them.
    /// </summary>
    public class ExampleForm : Form
    {
        // The DPUruNet stand-in scores the mean grey-level difference of two templates, 0 to 255,
        // and enrolls scans that lie within 20 of each other.
        const int ThresholdScore = 20;

        /// <summary>
        /// Keyed by finger position. Because the dictionary is sorted, its Keys and Values
        /// enumerate in the same ascending order, and Identify relies on that to pair each template
        /// with its finger.
        /// </summary>
        readonly SortedDictionary<int, Fmd> m_templates = new SortedDictionary<int, Fmd>();
        // The finger position of each template handed to the identification, in its order.
        readonly List<int> m_identifyFingers = new List<int>();
        readonly EnrollmentControl m_enrollment;
        readonly IdentificationControl m_identification;
        readonly Label m_status = new Label { Name = "status", Location = new Point(0, 480), Size = new Size(482, 20) };

        public ExampleForm(Reader reader)
        {
            Text = "ZenveNia example";
            ClientSize = new Size(482, 500);

            m_enrollment = new EnrollmentControl(reader, Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            m_enrollment.OnStartEnroll += (c, result, finger) => Status("Enrolling finger " + finger + ": touch the reader four times");
            m_enrollment.OnCaptured += (c, capture, finger) => Status("Captured: " + capture.Quality);
            // A finger that is enrolled again replaces its earlier template.
            m_enrollment.OnEnroll += (c, enrollment, finger) => { m_templates[finger] = enrollment.Data; Status("Finger " + finger + " enrolled"); };
            m_enrollment.OnCancel += (c, result, finger) => Status("Enrollment canceled");
            m_enrollment.OnDelete += (c, result, finger) => { m_templates.Remove(finger); Status("Finger " + finger + " deleted"); };

            // Starts with no templates; Identify replaces the list each time before it starts.
            m_identification = new IdentificationControl(reader, new List<Fmd>(), ThresholdScore, 0, Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            m_identification.Location = new Point(0, 346);
            m_identification.OnIdentify += Identified;

            Controls.Add(m_enrollment);
            Controls.Add(m_identification);
            AddButton("Identify", 346, Identify);
            AddButton("Stop", 386, Stop);
            AddButton("Cancel", 426, delegate { m_enrollment.Cancel(); });
            Controls.Add(m_status);

            // Closing the form makes the same calls as the Cancel and Stop buttons, so no
            // enrollment or identification is left running.
            FormClosing += delegate { m_enrollment.Cancel(); m_identification.StopIdentification(); };
        }

        void AddButton(string text, int top, EventHandler click)
        {
            Button button = new Button { Name = text, Text = text, Location = new Point(400, top), Size = new Size(75, 35) };
            button.Click += click;
            Controls.Add(button);
        }

        void Status(string text)
        {
            m_status.Text = text;
        }

        // Both controls share the reader, so the enrollment is canceled and locked while identifying.
        void Identify(object sender, EventArgs e)
        {
            m_enrollment.Cancel();
            // Keys and Values are read from the same unchanged dictionary, so the i-th template
            // given to the control belongs to m_identifyFingers[i].
            m_identifyFingers.Clear();
            m_identifyFingers.AddRange(m_templates.Keys);
            m_identification.Fmds = new List<Fmd>(m_templates.Values);
            // If the start fails, the enrollment stays usable and the status reports a missing
            // reader.
            m_enrollment.Enabled = !m_identification.StartIdentification();
            Status(m_enrollment.Enabled ? "No reader" : "Identifying: touch the reader");
        }

        void Stop(object sender, EventArgs e)
        {
            m_identification.StopIdentification();
            m_enrollment.Enabled = true;
            Status("Identification stopped");
        }

        void Identified(IdentificationControl control, IdentifyResult result)
        {
            // Indexes are gallery positions. With fingers 1 and 6 enrolled, the gallery is
            // [template 1, template 6], so index 1 reads back as finger 6, and several matches are
            // joined best first, e.g. "6, 1".
            if (result.ResultCode != Constants.ResultCode.DP_SUCCESS)
                Status("Not identified: " + result.ResultCode);
            else if (result.Indexes.Length == 0)
                Status("Not identified");
            else
                Status("Identified: finger " + string.Join(", ", Array.ConvertAll(result.Indexes, i => m_identifyFingers[i].ToString())));
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Windows Forms needs the single-threaded apartment on the UI thread. Without an
            // argument, the reader watches a folder named "reader", relative to the working
            // directory.
            Application.Run(new ExampleForm(new Reader(args.Length > 0 ? args[0] : "reader")));
        }
    }
}
