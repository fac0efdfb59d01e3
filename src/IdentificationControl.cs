/*
 * Captures fingerprints from a DPUruNet Reader on a background thread, converts each good capture
 * into an Fmd and identifies it against a gallery with Comparison.Identify, reporting results
 * through OnIdentify. StartIdentification opens the reader and starts IdentifyThread, which pulls
 * Fmds from the lazy CaptureExtract iterator. The volatile m_bThreadLock flag is true while that
 * worker runs. It blocks property setters and a second start, and the worker clears it after
 * disposing the reader. Worker outcomes go through UpdateView, which marshals onto the UI thread
 * and maps each message type to a picture and an event. StopIdentification and Dispose cancel the
 * capture and wait for the flag to drop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using DPUruNet;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace ZenveNia
{
    /// <summary>
    /// Capture and Identification Control for Windows Forms
    /// </summary>
    public partial class IdentificationControl : UserControl
    {
        //===[ Delegates and Events ]===================================================

        /// <summary>
        /// Finish Identification Event Handler
        /// </summary>
        /// <param name="IdentificationControl">Source</param>
        /// <param name="IdentificationResult">Result</param>
        public delegate void FinishIdentification(IdentificationControl IdentificationControl, IdentifyResult IdentificationResult);

        /// <summary>
        /// Finish Identification Event
        /// </summary>
        public event FinishIdentification OnIdentify = delegate { };



        public string CultureInfo
        {
            // Write-only: it reloads the resource manager and the label text for the named
            // culture, and the CultureInfo constructor throws on a name it does not recognise.
            set { InitializeResources(new CultureInfo(value)); }
        }
        //===[ Properties ]=============================================================

        /// <summary>
        /// Set/Gets the currenct Reader object
        /// </summary>
        public Reader Reader
        {
            get { return this.m_reader; }
            // Like the other setters below, a write made while the worker runs is dropped without
            // error, so the thread never sees a value change mid-run.
            set { if (!m_bThreadLock) this.m_reader = value; }
        }
        Reader m_reader;

        /// <summary>
        /// Sets/Gets the upper limit of identification matches that can occur 
        /// before stopping.  Specifying 0 indicates all possible matches
        /// </summary>
        public int MaximumResult
        {
            get { return this.m_maxResult; }
            set { if (!m_bThreadLock) this.m_maxResult = value; }
        }
        int m_maxResult;

        /// <summary>
        /// Sets/Gets the threshold score used to determine candidate match.
        /// </summary>
        public int ThresholdScore
        {
            get { return this.m_thresholdScore; }
            set { if (!m_bThreadLock) this.m_thresholdScore = value; }
        }
        int m_thresholdScore;

        /// <summary>
        /// Sets/Gets the enumeration of Fmds to be identified against
        /// </summary>
        public IEnumerable<Fmd> Fmds
        {
            get { return this.m_fmds; }
            set { if (!m_bThreadLock) this.m_fmds = value; }
        }
        IEnumerable<Fmd> m_fmds;

        /// <summary>
        /// Sets/Gets the capture mode
        /// </summary>
        public Constants.CapturePriority CapturePriority
        {
            get { return this.m_capturePriority; }
            set { if (!m_bThreadLock) this.m_capturePriority = value; }
        }
        /// <summary>
        /// Default only; the constructor overwrites it with its priority argument.
        /// </summary>
        Constants.CapturePriority m_capturePriority = Constants.CapturePriority.DP_PRIORITY_COOPERATIVE;


        //===[ Members ]================================================================

        Thread m_Thread;
        /// <summary>
        /// Volatile because the worker clears it in its finally block while the UI thread polls it
        /// in the stop and dispose loops.
        /// </summary>
        volatile bool m_bThreadLock;
        /// <summary>
        /// Written by the worker and read by UpdateView on the UI thread for
        /// IdentificationComplete.
        /// </summary>
        IdentifyResult m_identifyResult;
        CaptureResult m_captureResult;
        ResourceManager rm;
        Constants.Formats.Fmd m_galery_format;
        Constants.Formats.Fmd m_template_format;
        Constants.ResultCode m_result = Constants.ResultCode.DP_FAILURE;

        /// <param name="reader">Reader object</param>
        /// <param name="fmds">Enumeration Fmds</param>
        /// <param name="thresholdScore">Threshold Score</param>
        /// <param name="maximumResult">Maximum number of results allowed</param>
        /// <param name="priority">Capture Mode</param>
        public IdentificationControl(Reader reader, IEnumerable<Fmd> fmds, int thresholdScore, int maximumResult, Constants.CapturePriority priority)
        {
            InitializeComponent();

            m_reader = reader;
            m_fmds = fmds;
            // Only the first gallery Fmd is read, to learn the gallery format; a null enumeration
            // throws here.
            foreach (Fmd fmd in fmds)
            {
                m_galery_format = fmd.Format;
                break;
            }
            m_template_format = Constants.Formats.Fmd.ANSI;
            // Picks the format captured samples are extracted in: ANSI stays ANSI, ISO stays ISO,
            // DP_REGISTRATION becomes DP_VERIFICATION, and every other format falls back to ANSI.
            switch (m_galery_format)
            {
                case Constants.Formats.Fmd.ANSI: m_template_format = Constants.Formats.Fmd.ANSI; break;
                case Constants.Formats.Fmd.ISO: m_template_format = Constants.Formats.Fmd.ISO; break;
                case Constants.Formats.Fmd.DP_REGISTRATION: m_template_format = Constants.Formats.Fmd.DP_VERIFICATION; break;
                case Constants.Formats.Fmd.DP_PRE_REGISTRATION:
                case Constants.Formats.Fmd.DP_VERIFICATION:
                default: m_template_format = Constants.Formats.Fmd.ANSI; break;
            };
            m_thresholdScore = thresholdScore;
            m_maxResult = maximumResult;
            m_capturePriority = priority;

            // Null selects the current culture.
            InitializeResources(null);
        }

        /// <summary>
        /// Display resources to culture info
        /// </summary>
        /// <param name="value">CultureInfo</param>
        private void InitializeResources(CultureInfo value)
        {
            if (value == null) value = System.Globalization.CultureInfo.CurrentCulture;

            // The base name is the assembly name plus ".Strings". For an assembly named
            // ZenveNia that gives "ZenveNia.Strings", the same resource the Strings class
            // reads.
            rm = new System.Resources.ResourceManager(this.GetType().Assembly.GetName().Name + ".Strings", this.GetType().Assembly);

            lblIntroduction.Text = rm.GetString("Verification", value);
            pbPrint.Image = ZenveNia.Properties.Resources.Print;
        }

        /// <summary>
        /// Start the identification
        /// </summary>
		public bool StartIdentification()
        {
            // Refuses to start while a previous worker is still running.
            if (this.m_bThreadLock) return false;

			if(m_reader != null)
				m_result = m_reader.Open(m_capturePriority);

			// With no reader or a failed Open, it shows the Reader image and returns false without
			// starting a thread. m_result keeps the Open code, or its prior value when the reader
			// is null.
			if(m_reader == null || !m_result.Equals(Constants.ResultCode.DP_SUCCESS))
			{
				pbPrint.Image = ZenveNia.Properties.Resources.Reader;
				return false;
			}

            m_Thread = new Thread(new ThreadStart(IdentifyThread));
            // The flag is set before Start. If it were set after, a thread that finished quickly
            // could clear it first, leaving it stuck true and blocking every later start and
            // setter.
            this.m_bThreadLock = true;
            m_Thread.Start();

            return true;
        }

        /// <summary>
        /// Stop the identification process if running
        /// </summary>
        public Constants.ResultCode StopIdentification()
        {
            // Returned as is when there is no thread or the worker has already finished.
            m_result = Constants.ResultCode.DP_INVALID_DEVICE;

            try
            {
                int iCounter = 0;
                // It polls at most 50 times at 50 ms, about 2.5 s, cancelling the capture each
                // pass. DoEvents pumps the UI queue so a worker blocked in UpdateView's Invoke can
                // finish instead of waiting on this loop.
                if (m_Thread != null)
                    while (this.m_bThreadLock && iCounter < 50)
                    {
                        if (m_reader != null)
                            m_result = m_reader.CancelCapture();
                        Thread.Sleep(50);
                        Application.DoEvents();
                        iCounter++;
                    }

				pbPrint.Image = ZenveNia.Properties.Resources.Print;

                // This is the last CancelCapture code, or DP_INVALID_DEVICE if the loop never ran.
                return m_result; 
            }
            catch (Exception ex)
            {
                throw ex;
            } 
        }

        /// <summary>
        /// Identification thread
        /// </summary>
        private void IdentifyThread()
        {
            try
            {
                // CaptureExtract runs one capture cycle per iteration and ends the loop when it
                // breaks on an error or a cancel.
                foreach (Fmd fmd in CaptureExtract())
                {
                  m_identifyResult = Comparison.Identify(fmd, 0, this.m_fmds, m_thresholdScore, m_maxResult);
                  // Only successful identifications reach UpdateView; a failed Identify is dropped
                  // and the next capture begins.
                  if (m_identifyResult.ResultCode == Constants.ResultCode.DP_SUCCESS)
                  {
                    UpdateView(m_identifyResult.ResultCode, MessageType.IdentificationComplete, string.Empty);
                  }
                }
            }
            catch (Exception ex)
            {
              // Any exception ends the worker with an IdentificationError carrying DP_FAILURE;
              // UpdateView ignores the message text for this type.
              UpdateView(Constants.ResultCode.DP_FAILURE, MessageType.IdentificationError, ex.Message);
            }
            finally
            {
				if(m_reader != null)
					m_reader.Dispose();
                // Clearing the flag last releases the stop and dispose wait loops and re-enables
                // the setters; the reader was already disposed above.
                this.m_bThreadLock = false;
            }
        }

        /// <summary>
        /// Capture and extract Fmd object from a sample
        /// </summary>
        /// <returns>IEnumerable of Fmd</returns>
        private IEnumerable<Fmd> CaptureExtract()
        {
            // Left only through break, and each break ends the enumeration and therefore the
            // worker.
            while (true)
            {
                Fmd fmd = null;

                // GetStatus refreshes Reader.Status; while the reader is busy it retries every 50
                // ms.
                this.m_result = this.m_reader.GetStatus();        // Check the status of the fingerprint reader
                if (this.m_reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_BUSY)
                {
                    Thread.Sleep(50);
                    continue;
                }
                if (this.m_reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION)
                {
                    // After calibrating it goes on to capture without checking the status again.
                    this.m_reader.Calibrate();
                }
                else if (this.m_reader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY || m_result != Constants.ResultCode.DP_SUCCESS)
                {
                    // Any status other than ready, or a failed GetStatus, is reported as a
                    // CaptureError and stops capturing.
                    UpdateView(m_result, MessageType.CaptureError, string.Empty);
                    break;
                }

                // The timeout of int.MaxValue makes Capture wait for a finger until CancelCapture
                // interrupts it. Captures use the reader's first listed resolution.
                this.m_captureResult = this.m_reader.Capture(Constants.Formats.Fid.ANSI, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, int.MaxValue, this.m_reader.Capabilities.Resolutions[0]);
                // A failed capture reports and stops; a canceled quality stops silently, which is
                // how a stop request ends the loop. Any other non-good quality is reported and the
                // loop captures again, and only good captures are extracted.
                if (m_captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                {
                    UpdateView(m_captureResult.ResultCode, MessageType.CaptureError, string.Empty);
                    break;
                }
                else
                    if (m_captureResult.Quality == Constants.CaptureQuality.DP_QUALITY_CANCELED)
                        break;
                    else
                        if (m_captureResult.Quality != Constants.CaptureQuality.DP_QUALITY_GOOD)
                            UpdateView(Constants.ResultCode.DP_SUCCESS, MessageType.CaptureBadQuality, m_captureResult.Quality.ToString());
                        else
                        {
                            // Create Fmd object
                            DataResult<Fmd> resultConversion = FeatureExtraction.CreateFmdFromFid(this.m_captureResult.Data, this.m_template_format);

                            // Check the status code and detail what is wrong with it
                            fmd = resultConversion.Data;
                            // DP_TOO_SMALL_AREA still yields its Fmd for identification.
                            if (resultConversion.ResultCode == Constants.ResultCode.DP_SUCCESS || resultConversion.ResultCode == Constants.ResultCode.DP_TOO_SMALL_AREA)
                            {
                                yield return fmd;
                            }
                            else
                                if (resultConversion.ResultCode != Constants.ResultCode.DP_TOO_SMALL_AREA)
                                {
                                    // UpdateView does nothing for ConvertError, so the worker ends
                                    // without raising OnIdentify.
                                    UpdateView(resultConversion.ResultCode, MessageType.ConvertError, string.Empty);
                                    break;
                                }
                        }
            }
        }

        /// <summary>
        /// Dispose object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // After base disposal it waits for the worker in the same way as StopIdentification,
            // discarding the cancel codes.
            base.Dispose(disposing);

            // Release object and do some cleanup
            int iCounter = 0;
            if (m_Thread != null)
                while (this.m_bThreadLock && iCounter < 50)
                {
                    if (m_reader != null)
                        m_reader.CancelCapture();
                    Thread.Sleep(50);
                    Application.DoEvents();
                    iCounter++;
                }

            pbPrint.Image = ZenveNia.Properties.Resources.Print;

        }


        //===[ Utility functions and properties ]====================================

        /// <summary>
        /// View result delegate
        /// </summary>
        /// <param name="result">Result code</param>
        /// <param name="type">Message type</param>
        /// <param name="additionalInfo">Additional information</param>
        private delegate void UpdateViewCallback(Constants.ResultCode result, MessageType type, string additionalInfo);

        /// <summary>
        /// Message Type
        /// </summary>
        private enum MessageType
        {
            IdentificationComplete,
            IdentificationError,
            CaptureError,
            CaptureBadQuality,
            ConvertError
        }

        /// <summary>
        /// Update the result to the window interface
        /// </summary>
        /// <param name="result">Result status</param>
        /// <param name="type">Message type</param>
        /// <param name="additionalInfo">Additional information</param>
        private void UpdateView(Constants.ResultCode result, MessageType type, string additionalInfo)
        {
            // Worker calls re-enter through Invoke, which blocks the worker until the handler has
            // run on the UI thread.
            if (pbPrint.InvokeRequired)
            {
                UpdateViewCallback d = new UpdateViewCallback(UpdateView);
                this.Invoke(d, new object[] { result, type, additionalInfo });
            }
            else
            {
                switch (type)
                {
                    case MessageType.IdentificationComplete:
                        // An empty Indexes array shows NotIdentified and a non-empty one shows
                        // Identified; the event fires in both cases, but not when the result or
                        // its Indexes is null.
                        if (m_identifyResult != null && m_identifyResult.Indexes != null)
                        {
							pbPrint.Image = m_identifyResult.Indexes.Length.Equals(0) ? ZenveNia.Properties.Resources.NotIdentified : ZenveNia.Properties.Resources.Identified;
							OnIdentify(this, m_identifyResult);
                        }
                        break;
                    case MessageType.IdentificationError:
                        pbPrint.Image = ZenveNia.Properties.Resources.Reader;
                        // Error events carry the result code and null indexes.
                        OnIdentify(this, new IdentifyResult(result, null));
                        break;
                    case MessageType.CaptureError:
                        pbPrint.Image = ZenveNia.Properties.Resources.Reader;
                        OnIdentify(this, new IdentifyResult(result, null));
                        break;
                    case MessageType.CaptureBadQuality:
                        pbPrint.Image = ZenveNia.Properties.Resources.NotIdentified;
                        // The quality arrives as its enum name, so it is matched by string. For
                        // example, DP_QUALITY_NO_FINGER equals that name and raises DP_NO_DATA,
                        // and a fake finger raises DP_INVALID_PARAMETER. Other poor qualities only
                        // change the picture.
                        if (Constants.CaptureQuality.DP_QUALITY_FAKE_FINGER.ToString().Equals(additionalInfo))
                        {
                            OnIdentify(this, new IdentifyResult(Constants.ResultCode.DP_INVALID_PARAMETER, null));
                        }
                        else if (Constants.CaptureQuality.DP_QUALITY_NO_FINGER.ToString().Equals(additionalInfo))
                        {
                            OnIdentify(this, new IdentifyResult(Constants.ResultCode.DP_NO_DATA, null));
                        }
                        break;
                    case MessageType.ConvertError:
                        // Conversion errors change neither the picture nor raise the event.
                        break;
                }
            }
        }
    }
}
