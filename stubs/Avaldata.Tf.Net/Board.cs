// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System.Collections.Generic;

namespace Avaldata.Tf.Net
{
    /// <summary>A simulated board: its features, its camera and who holds it open, kept for the life of the process.</summary>
    internal class Board
    {
        private static readonly Dictionary<uint, Board> Boards = new Dictionary<uint, Board>();

        internal static Board Get(uint index)
        {
            lock (Boards)
            {
                if (!Boards.TryGetValue(index, out Board board))
                    Boards[index] = board = new Board(index);
                return board;
            }
        }

        private Board(uint index)
        {
            Camera = new ITraAcqCamera($"TFSIM{index + 1:D4}");
        }

        internal readonly FeatureTable Features = new FeatureTable(new Dictionary<string, object>
        {
            ["Width"] = 640,
            ["Height"] = 480,
            ["ExposureTime"] = 10000,
            ["DeviceScanType"] = "Areascan",
            ["Encoder"] = "Off",
            ["EncoderDirection"] = "Forward",
            ["TriggerSource"] = "Software",
            ["TriggerMode"] = "Off",
            ["ExposureMode"] = "Timed",
            ["ExposureActivation"] = "LevelHigh",
        });

        internal readonly ITraAcqCamera Camera;

        /// <summary>The grabber that holds the board open, or null.</summary>
        internal ITraAcqGrabber Holder;
    }
}
