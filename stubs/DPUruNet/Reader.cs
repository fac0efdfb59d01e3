// Stand-in for the DPUruNet fingerprint reader, a device: a folder of image files. Each image file
// that appears in the folder is one touch of the glass, taken in name order.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

namespace DPUruNet
{
    public class Reader : IDisposable
    {
        private readonly string m_folder;
        // Kept across Dispose and Open, so a file is only ever taken once by this reader.
        private readonly HashSet<string> m_taken = new HashSet<string>(StringComparer.Ordinal);
        private volatile bool m_open;
        private volatile bool m_cancel;

        public Reader(string folder)
        {
            m_folder = folder;
            Status = new ReaderStatus();
            Capabilities = new ReaderCapabilities();
        }

        public ReaderStatus Status { get; private set; }
        public ReaderCapabilities Capabilities { get; private set; }

        public Constants.ResultCode Open(Constants.CapturePriority priority)
        {
            m_open = Directory.Exists(m_folder);
            return m_open ? Constants.ResultCode.DP_SUCCESS : Constants.ResultCode.DP_DEVICE_FAILURE;
        }

        public Constants.ResultCode GetStatus()
        {
            if (!m_open || !Directory.Exists(m_folder))
                return Constants.ResultCode.DP_DEVICE_FAILURE;

            Status.Status = Constants.ReaderStatuses.Ready;
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode Calibrate()
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode CancelCapture()
        {
            m_cancel = true;
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>
        /// Waits, polling the folder, for an image file that this reader has not taken yet, and
        /// scans the first of them in name order. CancelCapture ends the wait with quality Canceled.
        /// </summary>
        public CaptureResult Capture(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int timeout, int resolution)
        {
            m_cancel = false;
            while (!m_cancel)
            {
                if (!m_open || !Directory.Exists(m_folder))
                    return new CaptureResult(Constants.ResultCode.DP_DEVICE_FAILURE, Constants.CaptureQuality.Canceled, -1, null);

                string[] files = Directory.GetFiles(m_folder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (m_taken.Add(file))
                        return Scan(file);
                }
                Thread.Sleep(50);
            }
            return new CaptureResult(Constants.ResultCode.DP_SUCCESS, Constants.CaptureQuality.Canceled, -1, null);
        }

        private static CaptureResult Scan(string file)
        {
            Bitmap bitmap;
            try
            {
                bitmap = new Bitmap(file);
            }
            catch (Exception)
            {
                return new CaptureResult(Constants.ResultCode.DP_FAILURE, Constants.CaptureQuality.Canceled, -1, null);
            }

            using (bitmap)
            {
                byte[] grey = new byte[bitmap.Width * bitmap.Height];
                Color first = bitmap.GetPixel(0, 0);
                bool oneColour = true;
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        oneColour &= c.ToArgb() == first.ToArgb();
                        grey[y * bitmap.Width + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
                }

                // Nothing on the glass: the image is one colour throughout.
                if (oneColour)
                    return new CaptureResult(Constants.ResultCode.DP_SUCCESS, Constants.CaptureQuality.NoFinger, -1, null);

                return new CaptureResult(Constants.ResultCode.DP_SUCCESS, Constants.CaptureQuality.Good, -1, new Fid(bitmap.Width, bitmap.Height, grey));
            }
        }

        public void Dispose()
        {
            m_open = false;
        }
    }

    public class ReaderStatus
    {
        public Constants.ReaderStatuses Status { get; internal set; }
    }

    public class ReaderCapabilities
    {
        private readonly int[] m_resolutions = { 500 };

        public int[] Resolutions { get { return m_resolutions; } }
    }
}
