// Stand-in for the DPUruNet fingerprint SDK: template extraction, identification and enrollment,
// worked out on the grey levels of the scanned images. Real minutiae matching is not attempted.
using System;
using System.Collections.Generic;

namespace DPUruNet
{
    public static class FeatureExtraction
    {
        internal const int GridSize = 8;

        /// <summary>The mean grey level of each cell of a GridSize x GridSize grid laid over the image.</summary>
        public static DataResult<Fmd> CreateFmdFromFid(Fid fid, Constants.Formats.Fmd format)
        {
            int[] sums = new int[GridSize * GridSize];
            int[] counts = new int[GridSize * GridSize];
            for (int y = 0; y < fid.Height; y++)
            {
                for (int x = 0; x < fid.Width; x++)
                {
                    int cell = (y * GridSize / fid.Height) * GridSize + x * GridSize / fid.Width;
                    sums[cell] += fid.GreyLevels[y * fid.Width + x];
                    counts[cell]++;
                }
            }

            for (int i = 0; i < sums.Length; i++)
                sums[i] = counts[i] == 0 ? 0 : sums[i] / counts[i];

            return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd(format, sums));
        }
    }

    public static class Comparison
    {
        /// <summary>
        /// Scores each gallery template against the probe (0 for identical, growing with the
        /// difference) and lists the positions that score under the threshold, best first, at
        /// most maxResults of them when maxResults is above 0.
        /// </summary>
        public static IdentifyResult Identify(Fmd probe, int probeIndex, IEnumerable<Fmd> gallery, int thresholdScore, int maxResults)
        {
            List<KeyValuePair<int, int>> matches = new List<KeyValuePair<int, int>>();
            int index = 0;
            foreach (Fmd fmd in gallery)
            {
                int score = Dissimilarity(probe, fmd);
                if (score < thresholdScore)
                    matches.Add(new KeyValuePair<int, int>(score, index));
                index++;
            }

            matches.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value));
            if (maxResults > 0 && matches.Count > maxResults)
                matches.RemoveRange(maxResults, matches.Count - maxResults);

            return new IdentifyResult(Constants.ResultCode.DP_SUCCESS, matches.ConvertAll(m => m.Value).ToArray());
        }

        /// <summary>The mean difference of grey level between the cells of two templates.</summary>
        internal static int Dissimilarity(Fmd a, Fmd b)
        {
            int sum = 0;
            for (int i = 0; i < a.Cells.Length; i++)
                sum += Math.Abs(a.Cells[i] - b.Cells[i]);
            return sum / a.Cells.Length;
        }
    }

    public static class Enrollment
    {
        internal const int ScanCount = 4;
        internal const int Tolerance = 20;

        /// <summary>
        /// Pulls ScanCount scans one at a time. When each lies within Tolerance of the first, their
        /// cells are averaged into one template; one that does not ends the set as invalid, and
        /// scans that run out before ScanCount give a failure.
        /// </summary>
        public static DataResult<Fmd> CreateEnrollmentFmd(Constants.Formats.Fmd format, IEnumerable<Fmd> scans)
        {
            List<Fmd> taken = new List<Fmd>();
            foreach (Fmd scan in scans)
            {
                if (taken.Count > 0 && Comparison.Dissimilarity(taken[0], scan) > Tolerance)
                    return new DataResult<Fmd>(Constants.ResultCode.DP_ENROLLMENT_INVALID_SET, null);

                taken.Add(scan);
                if (taken.Count == ScanCount)
                {
                    int[] cells = new int[scan.Cells.Length];
                    for (int i = 0; i < cells.Length; i++)
                    {
                        foreach (Fmd fmd in taken)
                            cells[i] += fmd.Cells[i];
                        cells[i] /= ScanCount;
                    }
                    return new DataResult<Fmd>(Constants.ResultCode.DP_SUCCESS, new Fmd(format, cells));
                }
            }
            return new DataResult<Fmd>(Constants.ResultCode.DP_FAILURE, null);
        }
    }
}
