// Stand-in for the DPUruNet fingerprint SDK: the data that the reader and the matching code hand
// to the controls.
namespace DPUruNet
{
    /// <summary>A scanned image: one grey level (0 to 255) a pixel, row by row.</summary>
    public class Fid
    {
        internal Fid(int width, int height, byte[] greyLevels)
        {
            Width = width;
            Height = height;
            GreyLevels = greyLevels;
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        internal byte[] GreyLevels { get; private set; }
    }

    /// <summary>A template: the mean grey level of each cell of a fixed grid laid over the image.</summary>
    public class Fmd
    {
        internal Fmd(Constants.Formats.Fmd format, int[] cells)
        {
            Format = format;
            Cells = cells;
        }

        public Constants.Formats.Fmd Format { get; private set; }
        internal int[] Cells { get; private set; }
    }

    public class CaptureResult
    {
        // The score is not kept: the controls pass -1 and never read one back.
        public CaptureResult(Constants.ResultCode resultCode, Constants.CaptureQuality quality, int score, Fid data)
        {
            ResultCode = resultCode;
            Quality = quality;
            Data = data;
        }

        public Constants.ResultCode ResultCode { get; private set; }
        public Constants.CaptureQuality Quality { get; private set; }
        public Fid Data { get; private set; }
    }

    public class DataResult<T>
    {
        public DataResult(Constants.ResultCode resultCode, T data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public Constants.ResultCode ResultCode { get; private set; }
        public T Data { get; private set; }
    }

    public class IdentifyResult
    {
        /// <param name="indexes">Positions in the gallery that matched, best first.</param>
        public IdentifyResult(Constants.ResultCode resultCode, int[] indexes)
        {
            ResultCode = resultCode;
            Indexes = indexes;
        }

        public Constants.ResultCode ResultCode { get; private set; }
        public int[] Indexes { get; private set; }
    }
}
