/*
 * Shows two hands drawn as ten clickable finger polygons and runs fingerprint enrollment on a
 * DPUruNet reader for the finger the user clicks. A click on an enabled finger that is not
 * enrolled opens the reader, switches to the capture view and starts a background thread. That
 * thread passes the lazy CaptureExtract sequence to Enrollment.CreateEnrollmentFmd, so captures
 * run only as the library pulls feature sets. Every status change from the thread goes through
 * UpdateView, which marshals to the UI thread, swaps pictures and raises the public events.
 * m_bThreadLock marks a run in progress, freezes the option setters and blocks a second run, while
 * reset stops the capture loop and is set by Cancel and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DPUruNet;


namespace ZenveNia
{
    public partial class EnrollmentControl : UserControl
    {
        //delegate to update the status of the tablet
        private delegate void UpdateViewCallback(
            Constants.ResultCode result, // resultCode
            MessageType type, // message type
            string additionalInfo
            );

        /// <summary>
        /// Raised on the UI thread by Enroll just after the capture thread has started. The index
        /// is 0 to 9, following the polygon table in InitializeHands: 0 is the right thumb through
        /// 4 the right little finger, then 5 the left thumb through 9 the left little finger.
        /// </summary>
        public delegate void StartEnrollment(
            EnrollmentControl enrollmentControl, // reference to this (sender)
             Constants.ResultCode result, // return value
             int fingerPosition // index of finger being enrolled
        );

        /// <summary>
        /// Raised from UpdateView for EnrollmentComplete, after the finger has been highlighted but
        /// before m_currentFingerCount is incremented. The result passed is m_enrollmentResult,
        /// whose ResultCode is DP_SUCCESS on this path.
        /// </summary>
        public delegate void FinishEnrollment(
            EnrollmentControl enrollmentControl, // reference to this (sender)
            DataResult<Fmd> enrollmentResult, // return value of raw fmd
            int fingerPosition // index of finger being enrolled
        );

        /// <summary>
        /// Raised with the real CaptureResult after each good capture. It is also raised with a
        /// result built in UpdateView: DP_DEVICE_FAILURE with Canceled quality on a capture error,
        /// or DP_SUCCESS with NoFinger or FakeFinger quality on a bad capture.
        /// </summary>
        public delegate void FingerprintCaptured(
            EnrollmentControl enrollmentControl, // reference to this (sender)
            CaptureResult captureResult, // return value of captured fingerprint
            int fingerPosition // index of finger being enrolled
        );

        /// <summary>
        /// Raised by Cancel, by Dispose and after too many failed tries. Each call shown passes
        /// DP_SUCCESS.
        /// </summary>
        public delegate void CancelEnrollment(
            EnrollmentControl enrollmentControl, // reference to this (sender)
            Constants.ResultCode result, // return status
            int fingerPosition // index of finger being enrolled
        );

        /// <summary>
        /// Raised by pbHands_Click only after the user confirms the prompt, by which point the
        /// count has been lowered and the finger unhighlighted.
        /// </summary>
        public delegate void DeleteEnrollment(
            EnrollmentControl enrollmentControl, // reference to this (sender)
            Constants.ResultCode result,// return status
            int fingerPosition // index of finger being deleted
        );

        /// <summary>
        /// Each event starts with an empty anonymous handler, so raising it with no subscribers
        /// does not throw and callers need no null check.
        /// </summary>
        public event StartEnrollment OnStartEnroll = new StartEnrollment(delegate { });
        public event FinishEnrollment OnEnroll = new FinishEnrollment(delegate { });
        public event FingerprintCaptured OnCaptured = new FingerprintCaptured(delegate { });
        public event CancelEnrollment OnCancel = new CancelEnrollment(delegate {});
        public event DeleteEnrollment OnDelete = new DeleteEnrollment(delegate { });

        //the possible messaging status's
        enum MessageType
        {
            EnrollmentComplete,
            EnrollmentError,
            EnrollmentTooManyTries,
            Cancel,
            /// <summary>
            /// CaptureStarted advances the numbering image, CaptureComplete flashes the touched and
            /// captured images, and the error kinds mostly close the capture view.
            /// </summary>
            CaptureStarted,
            CaptureComplete,
            CaptureError,
            CaptureBadQuality,
            ConvertError
        }

        /// <summary>
        /// Holds the last reader result, from Open in Enroll or GetStatus in the capture loop, and
        /// Cancel returns it. It starts as DP_FAILURE, so a Cancel before any reader call reports
        /// failure.
        /// </summary>
        private Constants.ResultCode m_result = Constants.ResultCode.DP_FAILURE;

        //strings
        private string m_deleteText = string.Empty;
        /// <summary>
        /// These are the message and caption for the delete confirmation in Delete, filled from the
        /// resources by InitializeResources.
        /// </summary>
        private string m_deleteTitleText = string.Empty;
        private string m_badenrollmentText = string.Empty;
        private string m_badenrollmentTitleText = string.Empty;
        // The culture set by the host, or null for the thread's; Cancel reloads the strings in it.
        private CultureInfo m_cultureInfo;
        /// <summary>
        /// An unknown culture name throws from the CultureInfo constructor before the field or any
        /// label changes.
        /// </summary>
        public string CultureInfo { set { m_cultureInfo = new System.Globalization.CultureInfo(value); InitializeResources(m_cultureInfo); } }

        /// <summary>
        /// Stops the loop in CaptureExtract. It is volatile because Cancel and Dispose set it on
        /// the UI thread while the enrollment thread reads it.
        /// </summary>
        private volatile bool reset;

        //thread controlled option variables
        private Constants.Formats.Fmd m_formatEnrollmentFmd = Constants.Formats.Fmd.ANSI;
        /// <summary>
        /// Writes are silently dropped while a run is active, so the thread sees one format for its
        /// whole run. DP_REGISTRATION is used only for the final enrollment, with each capture
        /// extracted as DP_PRE_REGISTRATION.
        /// </summary>
        public Constants.Formats.Fmd FormatEnrollmentFmd { get { return m_formatEnrollmentFmd; } set { if (!m_bThreadLock) m_formatEnrollmentFmd = value; } }

        private Constants.Formats.Fid m_FormatCaptureFid = Constants.Formats.Fid.ANSI;
        public Constants.Formats.Fid FormatCaptureFid { get { return m_FormatCaptureFid; } set { if (!m_bThreadLock) m_FormatCaptureFid = value; } }

        private int m_maxEnrollFingerCount = 10;
        /// <summary>
        /// Only 0 to 10 is accepted. Enroll refuses once m_currentFingerCount reaches this value,
        /// so 0 blocks every enrollment, and with 2 and two fingers enrolled a third click does
        /// nothing.
        /// </summary>
        public int MaxEnrollFingerCount { get { return m_maxEnrollFingerCount; } set { if (!m_bThreadLock && value >= 0 && value <= 10) m_maxEnrollFingerCount = value; } }

        private Constants.CapturePriority m_capturePriority = Constants.CapturePriority.DP_PRIORITY_COOPERATIVE;
        public Constants.CapturePriority CapturePriority { get { return m_capturePriority; } set { if (!m_bThreadLock) m_capturePriority = value; } }

        /// <summary>
        /// Enroll opens this reader at the start of each run, and the enrollment thread disposes it
        /// when the run ends.
        /// </summary>
        public DPUruNet.Reader Reader { get { return m_reader; } set { m_reader = value; } }

        //these keep track of a specific users finger enrollment status
        public int EnrolledFingerMask
        {
            // Packs fingerEnrolled into bit i for finger i. With fingers 0 and 6 enrolled the
            // result is 1 + 64 = 65.
            get
            {
                int returnValue = 0;
                for (int i = 0; i < 10; i++)
                    returnValue += ((fingerEnrolled[i]) ? 1 : 0) << i;

                return returnValue;
            }
            // Ignored while enrolling. Setting a bit shows finger i as enrolled, but clearing a
            // bit does not reset its image. m_currentFingerCount becomes the number of set bits.
            set
            {
                if (!m_bThreadLock)
                {
                    m_currentFingerCount = 0;
                    for (int i = 0; i < 10; i++)
                    {
                        // Bits above 9 are ignored. For a negative value, (value >> i) % 2 gives
                        // -1 rather than 1 for a set bit, so such bits read as clear; for example,
                        // -1 marks no finger.
                        fingerEnrolled[i] = ((value >> i) % 2) == 1;

                        if (fingerEnrolled[i])
                        {
                            m_currentFingerCount++;
                            // Each slot holds its own clone, so the old image is disposed before
                            // the slot is overwritten and the bitmap is not leaked.
                            fingerImage[i].Dispose();
                            fingerSmallImage[i].Dispose();
                            fingerImage[i] = (Bitmap)Properties.Resources.On1.Clone();
                            fingerSmallImage[i] = (Bitmap)Properties.Resources.On1.Clone();
                        }
                    }
                    // Repaints pbHands at once so the new mask shows without waiting for another
                    // change.
                    RedrawHands();
                }
            }
        }
        /// <summary>
        /// A disabled finger is skipped by pbHands_Click only when it is not enrolled, so an
        /// enrolled, disabled finger can still be deleted. Nothing is redrawn, because disabled
        /// fingers look the same as others.
        /// </summary>
        public int DisabledFingerMask
        {
            get
            {
                int returnValue = 0;
                for (int i = 0; i < 10; i++)
                    returnValue += ((fingerDisabledMask[i]) ? 1 : 0) << i;

                return returnValue;
            }
            set
            {
                if (!m_bThreadLock)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        fingerDisabledMask[i] = ((value >> i) % 2) == 1;
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the enrolled flag and the large image of m_currentIndex. The count is kept
        /// by the callers, with EnrollThread raising it and Delete lowering it, and
        /// fingerSmallImage is left as it is.
        /// </summary>
        private void SwitchFingerHighlight(bool On)
        {
            fingerEnrolled[m_currentIndex] = On;
            //switch finger highlight
            if (fingerImage[m_currentIndex] != null)
            {
                fingerImage[m_currentIndex].Dispose();
                fingerImage[m_currentIndex] = null;
            }

            fingerImage[m_currentIndex] = (On) ? (Bitmap)Properties.Resources.On1.Clone() : (Bitmap)Properties.Resources.Off1.Clone();

            //redraw
            RedrawHands();
        }

        private DPUruNet.Reader m_reader;
        private Thread m_Thread;
        /// <summary>
        /// Set on the UI thread just before the thread starts and cleared in the thread's finally.
        /// It gates Enroll, the option setters and the wait loops in Cancel and Dispose.
        /// </summary>
        private volatile bool m_bThreadLock;

        /// <summary>
        /// Written on the enrollment thread and read inside UpdateView. Invoke there waits for the
        /// UI thread, so the value read is the one just written.
        /// </summary>
        private DataResult<Fmd> m_enrollmentResult;
        /// <summary>
        /// Kept across captures and across runs, because CaptureExtract uses the previous quality
        /// to decide whether to announce a new step.
        /// </summary>
        private CaptureResult m_captureResult;
        /// <summary>
        /// Compared with m_maxEnrollFingerCount in Enroll. A successful run raises it, a confirmed
        /// delete lowers it, and the EnrolledFingerMask setter recounts it.
        /// </summary>
        private int m_currentFingerCount;
        /// <summary>
        /// Index 0 to 9 of the finger being enrolled or deleted. pbHands_Click sets it, and every
        /// event and every highlight call uses it.
        /// </summary>
        private int m_currentIndex;

        //resources for internationalization
        private int m_currentCaptureStep;
        private ResourceManager rm;

        /// <summary>
        /// Counts the good captures in the current run and is cleared when the thread starts.
        /// </summary>
        private int m_captureCount;

        /// <summary>
        /// Finger polygons in pbHands client coordinates, used both for hit-testing clicks and as
        /// fill regions when drawing.
        /// </summary>
        private Point[][] fingers;
        private bool[] fingerEnrolled;
        private bool[] fingerDisabledMask = new bool[10];
        private Image[] fingerImage;
        private Image[] fingerSmallImage;
        private bool[] previouslyInPolygon;

        /// <summary>
        /// InitializeComponent must run first, because InitializeHands, RedrawHands and
        /// InitializeResources all write into the picture boxes and labels it creates.
        /// </summary>
        public EnrollmentControl(Reader reader, Constants.CapturePriority priority)
        {
            InitializeComponent();
            InitializeHands();

            //draw hands
            RedrawHands();

            m_reader = reader;
            m_capturePriority = priority;

            //initialize resources for internationalization
            InitializeResources(null);
        }

        //localize the control based on the culture passed
        private void InitializeResources(CultureInfo value)
        {
            //if value is null, initialize to the culture of the running thread
            if (value == null)
                value = System.Globalization.CultureInfo.CurrentCulture;

            //create the culture specific resource manager
            rm = new ResourceManager(GetType().Assembly.GetName().Name + ".Strings", GetType().Assembly);

            //get the requested strings
            lblIntroduction.Text = rm.GetString("Introduction", value);
            lblIntroduction22.Text = rm.GetString("Introduction2", value);
            lblEnrollment2.Text = rm.GetString("Enrollment", value);
            lblSubTitle2.Text = rm.GetString("SubTitle", value);
            lblTitle2.Text = rm.GetString("Title", value);
            lblMessage.Text = rm.GetString("ConnectReader", value);
            // These four strings are stored for later message boxes rather than shown at once.
            m_deleteText = rm.GetString("Delete", value);
            m_deleteTitleText = rm.GetString("DeleteTitle", value);
            m_badenrollmentText = rm.GetString("BadEnrollment", value);
            m_badenrollmentTitleText = rm.GetString("BadEnrollmentTitle", value);

            //update the background message
            if (pbBackground.Image != null)
            {
                // Cancel and Dispose call this method again, so the previous background clone is
                // disposed before a new one is set.
                pbBackground.Image.Dispose();
                pbBackground.Image = null;
            }

            pbBackground.Image = (Bitmap)Properties.Resources.Enrollment.Clone();
        }

        /// <summary>
        /// The mouse position is converted to pbHands coordinates, which match the polygon table
        /// because the image is drawn at the picture box origin. An enrolled finger leads to a
        /// delete prompt, and an enabled finger that is not enrolled starts enrollment.
        /// </summary>
        private void pbHands_Click(object sender, EventArgs e)
        {
            Point point = pbHands.PointToClient(MousePosition);

            for (int i = 0; i < 10; i++)
            {
                if (PointInPolygon(point, fingers[i]))
                {
                    if (fingerEnrolled[i])
                    {
                        m_currentIndex = i;
                        // Delete shows a modal Yes/No box, and only on Yes is the highlight
                        // cleared and OnDelete raised.
                        if (Delete())
                        {
                            SwitchFingerHighlight(false);
                            OnDelete(this, Constants.ResultCode.DP_SUCCESS, m_currentIndex);
                        }
                    }
                    else if (!fingerDisabledMask[i])
                    {
                        m_currentIndex = i;
                        // The result of Enroll is ignored. A refusal because a run is active, the
                        // limit is reached or the reader is unavailable leaves the hand view
                        // unchanged.
                        Enroll();
                    }
                }
            }
        }

        /// <summary>
        /// Plain hand picture under both hand drawings; its size sets the size of each composed
        /// image.
        /// </summary>
        private Bitmap defaultImage = new Bitmap(Properties.Resources.Off1);

        //capture a fingerprint
        private bool Enroll()
        {
            if (m_bThreadLock)
                return false;

            if (m_currentFingerCount >= m_maxEnrollFingerCount)
                return false;

            //open the reader - this will check for locked readers and also ensure we're in exclusive or shared mode
            if (m_reader != null)
                m_result = m_reader.Open(m_capturePriority);

            // A missing reader or a failed Open shows lblMessage, which holds the connect-reader
            // text, and leaves the hand view as it is.
            if ((m_reader == null) || m_result != Constants.ResultCode.DP_SUCCESS)
            {
                lblMessage.Visible = true;
                return false;
            }

            //perform the initialization of the enrollment images
            InitializeEnrollmentView();

            //lock the thread, since the next call is async
            m_Thread = new System.Threading.Thread(EnrollThread);
            // The lock is set before Start, so no click or option change can get in while the
            // thread starts up. The thread clears it when it finishes.
            m_bThreadLock = true;
            m_Thread.Start();

            //perform callback
            OnStartEnroll(this, Constants.ResultCode.DP_SUCCESS, m_currentIndex);

            return true;
        }

        //background thread used for enrolling the users fingerprints
        private void EnrollThread()
        {
            // Runs off the UI thread. CaptureExtract is a lazy iterator, so the capture loop runs
            // inside CreateEnrollmentFmd as that call pulls feature sets, and ends when the
            // library stops asking or the iterator stops.
            try
            {
                m_captureCount = 0;

                //create an enrollment from the next few fingerprints captured
                m_enrollmentResult = Enrollment.CreateEnrollmentFmd(m_formatEnrollmentFmd, CaptureExtract());

                //check result
                if (m_enrollmentResult.ResultCode == Constants.ResultCode.DP_ENROLLMENT_INVALID_SET) //means that too many retries of capture failed
                {
                    // Goes through EnrollmentTooManyTries, which closes the capture view, raises
                    // OnCancel and shows a message box.
                    UpdateView(Constants.ResultCode.DP_SUCCESS, MessageType.EnrollmentTooManyTries, string.Empty);
                    return;
                }

                //check result
                if (m_enrollmentResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    // Other failures return without a message of their own. When the iterator
                    // ended on a capture or conversion error, UpdateView has already reported it.
                    return;
                }

                UpdateView(m_enrollmentResult.ResultCode, MessageType.EnrollmentComplete, string.Empty);
                // Incremented only after UpdateView has returned, by which point the finger has
                // been highlighted and OnEnroll raised.
                m_currentFingerCount++;
            }
            catch (Exception ex)
            {
                // Any exception from the reader or the library ends here and closes the capture
                // view.
                UpdateView(Constants.ResultCode.DP_FAILURE, MessageType.EnrollmentError, ex.Message);
            }
            finally
            {
                // The reader is disposed after every run, whatever the outcome, and the lock is
                // released last. The waiting loops in Cancel and Dispose therefore see the run end
                // only after this cleanup.
                if (m_reader != null)
                    m_reader.Dispose();

                m_bThreadLock = false;
            }
        }

        //format and return fmd's for enrollment
        private IEnumerable<DPUruNet.Fmd> CaptureExtract()
        {
            // Yields one feature set per good capture and stops on a cancel, a reader error or a
            // failed extraction. Clearing reset here starts each run fresh.
            reset = false;
            while (!reset)
            {
                DPUruNet.Fmd finger = null;
                //check capture quality and abort capture if necessary
                m_result = m_reader.GetStatus();
                if (m_reader.Status.Status == Constants.ReaderStatuses.Busy)
                {
                    // While the reader is busy, its status is polled every 50 ms without
                    // capturing.
                    Thread.Sleep(50);
                    continue;
                }
                else if( m_reader.Status.Status == Constants.ReaderStatuses.NeedCalibration )
                {
                    // After calibrating, the loop goes straight on to capture in the same pass
                    // without reading the status again.
                    m_reader.Calibrate();
                }
                else if (m_reader.Status.Status != Constants.ReaderStatuses.Ready || m_result != Constants.ResultCode.DP_SUCCESS)
                {
                    // When reset was already set by Cancel or Dispose, this is reported as Cancel,
                    // which changes nothing in UpdateView. Otherwise it is reported as
                    // CaptureError, which shows the connect-reader message.
                    if (!reset)
                    {
                        // Device was removed, communication failed, or some other serious error.
                        // In any of these cases we should abort capture and re-open the reader.
                        UpdateView(m_result, MessageType.CaptureError, string.Empty);
                    }
                    else
                    {
                        //This is the canceling path.
                        UpdateView(m_result, MessageType.Cancel, string.Empty);
                    }
                    reset = true;
                    break;
                }

                //capture just a few good fingerprints for enrollment
                if(m_captureResult == null)
                    UpdateView(Constants.ResultCode.DP_SUCCESS, MessageType.CaptureStarted, string.Empty);
                else if(m_captureResult.Quality == Constants.CaptureQuality.Good)
                    UpdateView(Constants.ResultCode.DP_SUCCESS, MessageType.CaptureStarted, string.Empty);
                    
                // The checks just above advance the step image only before the first capture or
                // after a good one, so a bad capture is retried at the same step. Capture waits up
                // to int.MaxValue for a finger, a cancel or an error, using the reader's first
                // listed resolution.
                m_captureResult = m_reader.Capture(m_FormatCaptureFid, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, int.MaxValue, m_reader.Capabilities.Resolutions[0]);

                // Figure out what to do based on the capture result
                if (m_captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    // Serious error, abort capture
                    UpdateView(m_captureResult.ResultCode, MessageType.CaptureError, string.Empty);
                    reset = true;
                    break;
                }
                else if (m_captureResult.Quality == Constants.CaptureQuality.Good)
                {
                    // Success, extract a new Fmd to save for enrollment
                    UpdateView(m_captureResult.ResultCode, MessageType.CaptureComplete, string.Empty);
                    // Counted before extraction, so a capture whose conversion then fails is still
                    // counted.
                    m_captureCount++;

                    DPUruNet.Constants.Formats.Fmd format = m_formatEnrollmentFmd;
                    // Each capture is extracted in pre-registration form when registration is
                    // requested; only CreateEnrollmentFmd builds the final format.
                    if (format == Constants.Formats.Fmd.DP_REGISTRATION)
                        format = Constants.Formats.Fmd.DP_PRE_REGISTRATION;

                    DataResult<Fmd> fmd = FeatureExtraction.CreateFmdFromFid(m_captureResult.Data, format);

                    // The data is read before the result is checked, but it is yielded only when
                    // extraction succeeded.
                    finger = fmd.Data;

                    if (fmd.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    {
                        UpdateView(fmd.ResultCode, MessageType.ConvertError, string.Empty);
                        reset = true;
                        break;
                    }
                    //Success
                    else
                    {
                        // Execution pauses here until the enrollment call asks for the next item,
                        // and reset is checked again when the loop resumes.
                        yield return finger;
                    }
                }
                else if (m_captureResult.Quality == Constants.CaptureQuality.Canceled)
                {
                    //the capture was canceled.  just abort.
                    UpdateView(m_captureResult.ResultCode, MessageType.Cancel, string.Empty);
                    // A canceled capture is usually caused by CancelCapture from Cancel or
                    // Dispose, and it ends the sequence.
                    reset = true;
                    break;
                }
                else if (m_captureResult.Quality == Constants.CaptureQuality.FakeFinger || m_captureResult.Quality == Constants.CaptureQuality.NoFinger)
                {
                    // Bad quality, let user try again:
                    //  CaptureQuality could be Constants.CaptureQuality.NoFinger or FakeFinger.
                    UpdateView(m_captureResult.ResultCode, MessageType.CaptureBadQuality, m_captureResult.Quality.ToString());
                    // The quality name is passed as text so that UpdateView can parse it back into
                    // the enum for OnCaptured.
                    continue;
                }
                else
                {
                    // Unhandled Constants.CaptureQuality, try again
                    continue;
                }
            }
        }

        //delete a users fingerprint
        private bool Delete()
        {
            //ask the user if they really want to do this
            if (MessageBox.Show(m_deleteText, m_deleteTitleText, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // Only the count changes here; pbHands_Click clears the highlight and raises
                // OnDelete. The prompt defaults to Yes.
                --m_currentFingerCount;

                return true;
            }

            return false;
        }

        //perform a cancelation
        public Constants.ResultCode Cancel()
        {
            // Stops a run from the UI thread. It calls CancelCapture and pumps messages every 50
            // ms until the lock clears or 75 tries pass, about 3.75 s. Pumping lets the thread's
            // pending Invoke calls into UpdateView finish, since the thread blocks on them. The
            // view and strings are then reset whether or not the thread stopped.
            try
            {
                //cancel
                reset = true;

                Application.DoEvents();

                int index = 0;

                if (m_Thread != null)
                {
                    while ((m_bThreadLock) && (index < 75))
                    {
                        if (m_reader != null)
                            m_reader.CancelCapture();
                        Thread.Sleep(50);
                        Application.DoEvents();

                        index++;
                    }
                }

                // OnCancel is raised even when no run was active.
                OnCancel(this, DPUruNet.Constants.ResultCode.DP_SUCCESS, m_currentIndex);

                lblMessage.Visible = false;

                UninitializeEnrollmentView();

                //initialize resources for internationalization
                InitializeResources(m_cultureInfo);

                // Returns the last reader result, which is DP_FAILURE if no reader call has been
                // made.
                return m_result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same stop sequence as Cancel, but waits at most 50 tries, about 2.5 s, and
        /// starts only after base.Dispose. It then clears all finger images and flags, redraws and
        /// restores the idle view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            reset = true;

            Application.DoEvents();

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);

            int index = 0;

            if (m_Thread != null)
            {
                while ((m_bThreadLock) && (index < 50))
                {
                    if (m_reader != null)
                        m_reader.CancelCapture();
                    Thread.Sleep(50);
                    Application.DoEvents();

                    index++;
                }
            }

            OnCancel(this, DPUruNet.Constants.ResultCode.DP_SUCCESS, m_currentIndex);

            lblMessage.Visible = false;

            InitializeHands();

            RedrawHands();

            UninitializeEnrollmentView();

            //initialize resources for internationalization
            InitializeResources(m_cultureInfo);
        }

        /// <summary>
        /// Disposes any existing finger images, fills both image arrays with Off1 clones, clears
        /// every enrolled flag and rebuilds the polygons. The disabled mask and
        /// m_currentFingerCount are left unchanged.
        /// </summary>
        private void InitializeHands()
        {
            if (fingerImage != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    fingerImage[i].Dispose();
                    fingerImage[i] = null;
                    fingerSmallImage[i].Dispose();
                    fingerSmallImage[i] = null;
                }
            }

            fingerImage = new Image[10];
            fingerSmallImage = new Image[10];
            for (int i = 0; i < 10; i++)
            {
                fingerImage[i] = (Bitmap)Properties.Resources.Off1.Clone();
                fingerSmallImage[i] = (Bitmap)Properties.Resources.Off1.Clone();
            }

            fingerEnrolled = new bool[10];
            previouslyInPolygon = new bool[10];
            int l;
            fingers = new Point[10][];

            //left little
            l = 9;
            // Each polygon lists its vertices in order around the finger, and PointInPolygon and
            // FillPolygon close it from the last vertex back to the first.
            fingers[l] = new Point[7];
            fingers[l][0] = new Point(18, 16);
            fingers[l][1] = new Point(8, 20);
            fingers[l][2] = new Point(7, 55);
            fingers[l][3] = new Point(14, 63);
            fingers[l][4] = new Point(22, 62);
            fingers[l][5] = new Point(30, 54);
            fingers[l][6] = new Point(30, 22);

            //left ring
            l = 8;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(48, 4);
            fingers[l][1] = new Point(38, 7);
            fingers[l][2] = new Point(30, 54);
            fingers[l][3] = new Point(34, 60);
            fingers[l][4] = new Point(43, 61);
            fingers[l][5] = new Point(49, 59);
            fingers[l][6] = new Point(52, 54);
            fingers[l][7] = new Point(58, 11);
            fingers[l][8] = new Point(53, 6);

            //left middle
            l = 7;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(78, 4);
            fingers[l][1] = new Point(68, 6);
            fingers[l][2] = new Point(51, 57);
            fingers[l][3] = new Point(56, 64);
            fingers[l][4] = new Point(63, 67);
            fingers[l][5] = new Point(69, 65);
            fingers[l][6] = new Point(72, 62);
            fingers[l][7] = new Point(73, 59);
            fingers[l][8] = new Point(87, 11);

            //left index
            l = 6;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(103, 20);
            fingers[l][1] = new Point(93, 20);
            fingers[l][2] = new Point(72, 63);
            fingers[l][3] = new Point(74, 69);
            fingers[l][4] = new Point(79, 73);
            fingers[l][5] = new Point(88, 73);
            fingers[l][6] = new Point(93, 69);
            fingers[l][7] = new Point(111, 27);
            fingers[l][8] = new Point(107, 22);

            //left thumb
            l = 5;
            fingers[l] = new Point[10];
            fingers[l][0] = new Point(115, 84);
            fingers[l][1] = new Point(82, 99);
            fingers[l][2] = new Point(79, 106);
            fingers[l][3] = new Point(82, 113);
            fingers[l][4] = new Point(89, 118);
            fingers[l][5] = new Point(96, 117);
            fingers[l][6] = new Point(126, 98);
            fingers[l][7] = new Point(128, 94);
            fingers[l][8] = new Point(126, 89);
            fingers[l][9] = new Point(121, 85);

            //right little
            l = 4;
            fingers[l] = new Point[7];
            fingers[l][0] = new Point(250, 16);
            fingers[l][1] = new Point(260, 20);
            fingers[l][2] = new Point(261, 55);
            fingers[l][3] = new Point(254, 63);
            fingers[l][4] = new Point(246, 62);
            fingers[l][5] = new Point(238, 54);
            fingers[l][6] = new Point(238, 22);

            //right ring
            l = 3;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(219, 4);
            fingers[l][1] = new Point(229, 7);
            fingers[l][2] = new Point(237, 54);
            fingers[l][3] = new Point(233, 60);
            fingers[l][4] = new Point(224, 61);
            fingers[l][5] = new Point(218, 59);
            fingers[l][6] = new Point(215, 54);
            fingers[l][7] = new Point(209, 11);
            fingers[l][8] = new Point(214, 6);

            //right middle
            l = 2;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(189, 4);
            fingers[l][1] = new Point(199, 6);
            fingers[l][2] = new Point(216, 57);
            fingers[l][3] = new Point(211, 64);
            fingers[l][4] = new Point(204, 67);
            fingers[l][5] = new Point(198, 65);
            fingers[l][6] = new Point(195, 62);
            fingers[l][7] = new Point(194, 59);
            fingers[l][8] = new Point(180, 11);

            //right index
            l = 1;
            fingers[l] = new Point[9];
            fingers[l][0] = new Point(164, 20);
            fingers[l][1] = new Point(174, 20);
            fingers[l][2] = new Point(195, 63);
            fingers[l][3] = new Point(193, 69);
            fingers[l][4] = new Point(188, 73);
            fingers[l][5] = new Point(179, 73);
            fingers[l][6] = new Point(174, 69);
            fingers[l][7] = new Point(156, 27);
            fingers[l][8] = new Point(160, 22);

            //right thumb
            l = 0;
            fingers[l] = new Point[10];
            fingers[l][0] = new Point(151, 84);
            fingers[l][1] = new Point(184, 99);
            fingers[l][2] = new Point(187, 106);
            fingers[l][3] = new Point(184, 113);
            fingers[l][4] = new Point(177, 118);
            fingers[l][5] = new Point(170, 117);
            fingers[l][6] = new Point(140, 98);
            fingers[l][7] = new Point(138, 94);
            fingers[l][8] = new Point(140, 89);
            fingers[l][9] = new Point(145, 85);
        }

        private void pbHands_MouseMove(object sender, MouseEventArgs e)
        {
        }

        // Draws the small hand highlight image
        private void DrawSmallHands()
        {
            //fill in the polygon for the finger/hand that's being captured
            if (fingerSmallImage[m_currentIndex] != null)
            {
                // Only the current finger is filled with On1 over the plain hands, whatever the
                // other fingers' state. pbSmallHands stretches the result to fit its size.
                fingerSmallImage[m_currentIndex].Dispose();
                fingerSmallImage[m_currentIndex] = null;
            }

            fingerSmallImage[m_currentIndex] = (Bitmap)Properties.Resources.On1.Clone();

            Bitmap temp = new Bitmap(defaultImage.Width, defaultImage.Height);
            using (Graphics g = Graphics.FromImage(temp))
            {
                g.DrawImage(defaultImage, 0, 0);

                using (Bitmap bitmap = new Bitmap(fingerSmallImage[m_currentIndex]))
                {
                    using (TextureBrush textureBrush = new TextureBrush(bitmap))
                    {
                        g.FillPolygon(textureBrush, fingers[m_currentIndex]);
                    }
                }
            }

            if (pbSmallHands.Image != null)
            {
                pbSmallHands.Image.Dispose();
                pbSmallHands.Image = null;
            }

            // The picture box gets a clone, so temp can be disposed straight after.
            pbSmallHands.Image = (Bitmap)temp.Clone();

            temp.Dispose();
            temp = null;
        }

        // Draw all the hands highlight images
        private void RedrawHands()
        {
            // Composes all ten fingers onto a copy of defaultImage, filling each polygon with a
            // texture brush of that finger's On1 or Off1 image, then swaps the result into
            // pbHands.
            Bitmap temp = new Bitmap(defaultImage.Width, defaultImage.Height);
            using (Graphics g = Graphics.FromImage(temp))
            {
                g.DrawImage(defaultImage, 0, 0);

                for (int i = 0; i < 10; i++)
                {
                    // A temporary Bitmap copy feeds each brush and is disposed along with it.
                    using (Bitmap bitmap = new Bitmap(fingerImage[i]))
                    {
                        using (TextureBrush textureBrush = new TextureBrush(bitmap))
                        {
                            g.FillPolygon(textureBrush, fingers[i]);
                        }
                    }
                }
            }

            if (pbHands.Image != null)
            {
                pbHands.Image.Dispose();
                pbHands.Image = null;
            }

            pbHands.Image = (Bitmap)temp.Clone();

            temp.Dispose();
            temp = null;
        }

        /// <summary>
        /// Even-odd ray test: each polygon edge whose half-open X range contains the point and
        /// whose line lies at a larger Y than the point flips inside. For the square
        /// (0,0),(10,0),(10,10),(0,10) and the point (5,5), only the edge at y 10 passes, so the
        /// result is true. The point (15,5) falls in no edge's range, so the result is false.
        /// </summary>
        private static bool PointInPolygon(Point point, Point[] polygon)
        {
            Point p1, p2;
            bool inside = false;

            // Fewer than three vertices cannot enclose anything, so the result is false.
            if (polygon.Length < 3)
            {
                return inside;
            }

            Point oldPoint = polygon[polygon.Length - 1];

            for (int i = 0; i < polygon.Length; i++)
            {
                Point newPoint = polygon[i];

                if (newPoint.X > oldPoint.X)
                {
                    p1 = oldPoint;
                    p2 = newPoint;
                }
                else
                {
                    p1 = newPoint;
                    p2 = oldPoint;
                }

                // Vertical edges never pass the X test, and a vertex shared by two edges is
                // counted in only one of them. The products are computed as long so that large
                // coordinates cannot overflow int.
                if ((newPoint.X < point.X) == (point.X <= oldPoint.X)
                    && (long)(point.Y - p1.Y) * (p2.X - p1.X)
                    < (long)(p2.Y - p1.Y) * (point.X - p1.X))
                {
                    inside = !inside;
                }

                oldPoint = newPoint;
            }

            return inside;
        }

        //update the status on the control
        private void UpdateView(Constants.ResultCode result, MessageType type, string additionalInfo)
        {
            //making this routine thread safe
            if (this.pbFingerEvents.InvokeRequired)
            {
                // On the enrollment thread, Invoke re-runs this method on the UI thread and blocks
                // until it returns, so the thread waits for each update, including any message
                // box.
                UpdateViewCallback uvc = new UpdateViewCallback(UpdateView);
                Invoke(uvc, new object[] { result, type, additionalInfo });
            }
            else
            {
                switch (type)
                {
                    case MessageType.CaptureStarted:
                        UpdateEnrollmentStep();
                        break;
                    // Handlers of OnEnroll see the finger already highlighted, but
                    // m_currentFingerCount is raised only after this returns.
                    case MessageType.EnrollmentComplete:
                        UninitializeEnrollmentView();
                        SwitchFingerHighlight(true);
                        OnEnroll(this, m_enrollmentResult, m_currentIndex);
                        break;
                    case MessageType.EnrollmentError:
                        UninitializeEnrollmentView();
                        break;
                    case MessageType.CaptureComplete:
                        // The touched image shows for 125 ms before the captured image replaces
                        // it. The Sleep blocks the UI thread, and through Invoke the capture
                        // thread as well.
                        if (pbFingerEvents.Image != null)
                        {
                            pbFingerEvents.Image.Dispose();
                            pbFingerEvents.Image = null;
                        }
                        pbFingerEvents.Image = (Bitmap)Properties.Resources.Touched.Clone();

                        Thread.Sleep(125);

                        if (pbFingerEvents.Image != null)
                        {
                            pbFingerEvents.Image.Dispose();
                            pbFingerEvents.Image = null;
                        }
                        pbFingerEvents.Image = (Bitmap)Properties.Resources.Captured.Clone();

                        OnCaptured(this, m_captureResult, m_currentIndex);
                        break;
                    case MessageType.CaptureError:
                        UninitializeEnrollmentView();
                        lblMessage.Visible = true;
                        // The result is built here with DP_DEVICE_FAILURE and Canceled quality,
                        // not taken from the reader.
                        OnCaptured(this, new DPUruNet.CaptureResult(Constants.ResultCode.DP_DEVICE_FAILURE, Constants.CaptureQuality.Canceled, -1, null), m_currentIndex);
                        break;
                    case MessageType.CaptureBadQuality:
                        // Allow for retry
                        OnCaptured(this, new DPUruNet.CaptureResult(Constants.ResultCode.DP_SUCCESS, (Constants.CaptureQuality)Enum.Parse(typeof(Constants.CaptureQuality), additionalInfo, true), -1, null), m_currentIndex);
                        break;
                    case MessageType.ConvertError:
                        UninitializeEnrollmentView();
                        break;
                    case MessageType.EnrollmentTooManyTries:
                        UninitializeEnrollmentView();
                        OnCancel(this, DPUruNet.Constants.ResultCode.DP_SUCCESS, m_currentIndex);
                        // The message text is fixed here rather than loaded from the resources.
                        MessageBox.Show("Enrollment was unsuccessful.  Please try again.", "Enrollment Unsuccessful");
                        break;
                    case MessageType.Cancel:
                        // Nothing is done here; Cancel itself restores the view after the thread
                        // stops.
                        break;
                    default:
                        UninitializeEnrollmentView();
                        break;
                }

                // Pumps messages so the changes can paint before control returns to the capture
                // thread.
                Application.DoEvents();
            }
        }

        //initialize the enrollment view to capture a new fingerprint
        private void InitializeEnrollmentView()
        {
            // Hiding the control during the swap keeps intermediate layouts from painting. It
            // shows the first step image and the small hand for the current finger.
            this.Visible = false;

            //switch off removed and show first
            if (pbFingerEvents.Image != null)
            {
                pbFingerEvents.Image.Dispose();
                pbFingerEvents.Image = null;
            }
            pbFingerEvents.Image = (Bitmap)Properties.Resources.Removed.Clone();
            pbFingerEvents.Visible = true;

            if (pbNumbering.Image != null)
            {
                pbNumbering.Image.Dispose();
                pbNumbering.Image = null;
            }
            pbNumbering.Image = (Bitmap)Properties.Resources.First.Clone();
            pbNumbering.Visible = true;

            pbHands.Visible = false;
            pbHands.Refresh();

            lblEnrollment2.Visible = true;
            lblIntroduction.Visible = false;
            lblIntroduction22.Visible = true;

            pbSmallHands.Visible = true;
            DrawSmallHands();
            pbSmallHands.Refresh();

            lblMessage.Visible = false;

            // The first CaptureStarted shows First again and moves the step to 1.
            m_currentCaptureStep = 0;

            this.Visible = true;
        }

        //uninitialize the enrollment view after the enrollment is complete
        private void UninitializeEnrollmentView()
        {
            // Reverses the visibility changes of InitializeEnrollmentView. lblMessage and the
            // images are left as they are; their images are replaced the next time they are shown.
            pbNumbering.Visible = false;
            pbFingerEvents.Visible = false;
            pbHands.Visible = true;

            lblEnrollment2.Visible = false;
            lblIntroduction.Visible = true;
            lblIntroduction22.Visible = false;

            pbSmallHands.Visible = false;
        }

        //update the enrollment step that determines how many images have been
        //captured during the enrollment process
        private void UpdateEnrollmentStep()
        {
            if (pbNumbering.Image != null)
            {
                pbNumbering.Image.Dispose();
                pbNumbering.Image = null;
            }

            // The post-increment shows the image for the current step and then moves on; for
            // example, step 2 shows Third and leaves the step at 3. From the ninth call onward,
            // the default case sets nothing, so the picture box is left without an image.
            switch (m_currentCaptureStep++)
            {
                case 0:
                    pbNumbering.Image = (Bitmap)Properties.Resources.First.Clone();
                    break;
                case 1:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Second.Clone();
                    break;
                case 2:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Third.Clone();
                    break;
                case 3:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Fourth.Clone();
                    break;
                case 4:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Fifth.Clone();
                    break;
                case 5:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Sixth.Clone();
                    break;
                case 6:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Seventh.Clone();
                    break;
                case 7:
                    pbNumbering.Image = (Bitmap)Properties.Resources.Eighth.Clone();
                    break;
                default:
                    break;
            }
        }
    }
}
