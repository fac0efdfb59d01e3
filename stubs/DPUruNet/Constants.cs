// Stand-in for the DPUruNet fingerprint SDK: the constants that the controls name. The controls
// name some statuses and qualities in two forms, so each of those enums carries both names for
// one value.
namespace DPUruNet
{
    public class Constants
    {
        public enum ResultCode
        {
            DP_SUCCESS,
            DP_FAILURE,
            DP_DEVICE_FAILURE,
            DP_INVALID_DEVICE,
            DP_INVALID_PARAMETER,
            DP_NO_DATA,
            DP_TOO_SMALL_AREA,
            DP_ENROLLMENT_INVALID_SET
        }

        public enum CapturePriority
        {
            DP_PRIORITY_COOPERATIVE
        }

        public enum ReaderStatuses
        {
            Ready, DP_STATUS_READY = Ready,
            Busy, DP_STATUS_BUSY = Busy,
            NeedCalibration, DP_STATUS_NEED_CALIBRATION = NeedCalibration
        }

        public enum CaptureQuality
        {
            Good, DP_QUALITY_GOOD = Good,
            NoFinger, DP_QUALITY_NO_FINGER = NoFinger,
            FakeFinger, DP_QUALITY_FAKE_FINGER = FakeFinger,
            Canceled, DP_QUALITY_CANCELED = Canceled
        }

        public enum CaptureProcessing
        {
            DP_IMG_PROC_DEFAULT
        }

        public class Formats
        {
            public enum Fmd
            {
                ANSI,
                ISO,
                DP_PRE_REGISTRATION,
                DP_REGISTRATION,
                DP_VERIFICATION
            }

            public enum Fid
            {
                ANSI
            }
        }
    }
}
