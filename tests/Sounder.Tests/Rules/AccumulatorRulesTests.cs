/*
 * Pins down how PingDataAccumulator turns pings into rendered lines, which fish it collects, and
 * the newest-first order of HistoryVisible. Each test feeds small hand-made byte arrays and
 * compares RenderData and FishList after each call. A true return means a line is ready in
 * RenderData. Each test builds its own objects, so no state carries over. xUnit creates one class
 * instance per test, so TestEnvironment.Ensure runs before each of them.
 */
using System.Linq;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Xunit;

namespace Sounder.Tests.Rules
{
    public class AccumulatorRulesTests
    {
        public AccumulatorRulesTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Builds a one-fish array at the given depth, the form both ping methods take as their
        /// second argument.
        /// </summary>
        private static Fish[] FishAt(int prDepth)
        {
            return new[] { new Fish { Depth = prDepth, Size = 1 } };
        }

        [Fact]
        public void StandardPingData_RendersEverySpeedPlusOnePingsWithTheIntegerMean()
        {
            // Speed 2 needs three pings per line: the first two return false and the third returns
            // true with the integer mean of each sample.
            PingDataAccumulator _pda = new PingDataAccumulator(2, 3);
            Assert.False(_pda.StandardPingData(new byte[] { 10, 0, 255 }, null));
            Assert.False(_pda.StandardPingData(new byte[] { 20, 0, 255 }, null));
            Assert.True(_pda.StandardPingData(new byte[] { 31, 1, 254 }, null));
            // The means truncate: (10+20+31)/3 = 20, (0+0+1)/3 = 0 and (255+255+254)/3 = 254.
            Assert.Equal(new byte[] { 20, 0, 254 }, _pda.RenderData);

            Assert.False(_pda.StandardPingData(new byte[] { 3, 3, 3 }, null));
            Assert.False(_pda.StandardPingData(new byte[] { 3, 3, 3 }, null));
            Assert.True(_pda.StandardPingData(new byte[] { 6, 3, 0 }, null));
            // The sums restart after a line: (3+3+6)/3 = 4 and (3+3+0)/3 = 2.
            Assert.Equal(new byte[] { 4, 3, 2 }, _pda.RenderData);
        }

        [Fact]
        public void MixedPingData_RendersTheMaximumOverTheABufferAndBBufferPings()
        {
            // The first ping fills slot 0's B buffer and completes the set on its own; after that
            // a ping into A and the next into B make one rendered line.
            PingDataAccumulator _pda = new PingDataAccumulator(0, 2);
            Assert.True(_pda.MixedPingData(new byte[] { 5, 50 }, null));
            Assert.Equal(new byte[] { 5, 50 }, _pda.RenderData);

            Assert.False(_pda.MixedPingData(new byte[] { 40, 10 }, null));
            Assert.True(_pda.MixedPingData(new byte[] { 20, 30 }, null));
            // Each sample is the larger of A (40,10) and B (20,30), giving 40,30.
            Assert.Equal(new byte[] { 40, 30 }, _pda.RenderData);
        }

        [Fact]
        public void ScrollSpeedChange_ReinitialisesOnTheNextPing()
        {
            PingDataAccumulator _pda = new PingDataAccumulator(2, 2);
            _pda.StandardPingData(new byte[] { 90, 90 }, null);
            _pda.StandardPingData(new byte[] { 90, 90 }, null);

            // The two pending pings are dropped; at speed 0 the next ping renders by itself.
            _pda.ScrollSpeed = 0;
            // Changing ScrollSpeed discards the two pings stored at speed 2, so this ping makes
            // the line by itself.
            Assert.True(_pda.StandardPingData(new byte[] { 6, 9 }, null));
            Assert.Equal(new byte[] { 6, 9 }, _pda.RenderData);

            // Raised to the slowest speed, 5, six pings make a line.
            _pda.ScrollSpeed = 5;
            // Five false returns and then a true one: speed 5 means six pings per line, counted
            // from the change.
            for (int i = 0; i < 5; i++)
            {
                Assert.False(_pda.StandardPingData(new byte[] { 6, 9 }, null));
            }
            Assert.True(_pda.StandardPingData(new byte[] { 6, 9 }, null));
        }

        [Fact]
        public void FishIcons_TheFishOfEachPingReachFishListWhenALineRenders()
        {
            PingDataAccumulator _standard = new PingDataAccumulator(1, 2);
            _standard.IsFishIcons = true;
            _standard.StandardPingData(new byte[2], FishAt(100));
            // At speed 1 the first ping only stores its fish; the list fills when the second ping
            // renders.
            Assert.Empty(_standard.FishList);
            _standard.StandardPingData(new byte[2], FishAt(200));
            Assert.Equal(new[] { 100, 200 }, _standard.FishList.Cast<Fish>().Select(f => f.Depth));

            PingDataAccumulator _mixed = new PingDataAccumulator(0, 2);
            _mixed.IsFishIcons = true;
            _mixed.MixedPingData(new byte[2], FishAt(300));
            _mixed.MixedPingData(new byte[2], FishAt(400));
            // The A-buffer ping at 400 renders nothing, so only the first line's fish is listed;
            // the next line adds 400 and 500 after 300.
            Assert.Equal(new[] { 300 }, _mixed.FishList.Cast<Fish>().Select(f => f.Depth));
            _mixed.MixedPingData(new byte[2], FishAt(500));
            Assert.Equal(new[] { 300, 400, 500 }, _mixed.FishList.Cast<Fish>().Select(f => f.Depth));

            PingDataAccumulator _off = new PingDataAccumulator(0, 2);
            _off.StandardPingData(new byte[2], FishAt(600));
            // With IsFishIcons left off, the fish passed in do not reach FishList.
            Assert.Empty(_off.FishList);
        }

        [Fact]
        public void HistoryVisible_KeepsTheNewestFirstAndDropsTheOldestWhenFull()
        {
            HistoryVisible _history = new HistoryVisible(3);
            for (int i = 1; i <= 4; i++)
            {
                _history.InsertPing(new SounderPing { SPDepth = i });
            }
            // Capacity 3 after four inserts: depth 1, the oldest, is gone, and index 0 holds the
            // newest.
            Assert.Equal(3, _history.GetHistoryCount());
            Assert.Equal(4, _history.FetchPing(0).SPDepth);
            Assert.Equal(3, _history.FetchPing(1).SPDepth);
            Assert.Equal(2, _history.FetchPing(2).SPDepth);
        }
    }
}
