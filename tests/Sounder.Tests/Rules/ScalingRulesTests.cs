/*
 * Checks how ping samples are resized into drawing buffers. SounderResizer compresses by taking
 * the maximum of each run and expands by repeating samples. ScaleData places the result at an
 * offset and zeroes the rest of the buffer. BottomLockScaler leaves a blank share when the window
 * starts above the surface. The pane's private RedrawBackBuffer rescales stored pings onto the
 * sonar back buffer. That last test needs a live pane, so it runs inside a PaneHarness and reaches
 * private members by reflection.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using Sounder.Tests.Jobs;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderSubscriptionUDP;
using Xunit;

namespace Sounder.Tests.Rules
{
    public class ScalingRulesTests
    {
        private readonly SounderResizer _resizer = new SounderResizer();

        public ScalingRulesTests()
        {
            TestEnvironment.Ensure();
        }

        private static byte[] Filled(int prLength, byte prValue)
        {
            return Enumerable.Repeat(prValue, prLength).ToArray();
        }

        // Samples 2..11 form the window; runs of 3, 2, 3, 2 give maxima 5, 7, 8, 6.
        private static readonly byte[] Source = { 99, 99, 1, 5, 2, 7, 3, 3, 8, 1, 6, 4 };

        [Fact]
        public void GetRenderData_ShorterTarget_TakesTheMaximumOfEachRunFromTheOrigin()
        {
            byte[] _render = new byte[4];
            // The arguments are source, target, origin and length: ten samples from index 2 go
            // into four slots, so the leading 99s are never read.
            _resizer.GetRenderData(Source, _render, 2, 10);
            Assert.Equal(new byte[] { 5, 7, 8, 6 }, _render);
        }

        [Fact]
        public void GetRenderData_LongerTarget_RepeatsEachSampleFromTheOrigin()
        {
            byte[] _render = new byte[5];
            _resizer.GetRenderData(new byte[] { 99, 10, 20, 99 }, _render, 1, 2);
            // Two samples go into five slots: the first fills three and the second two, so the
            // extra slot goes to the earlier sample.
            Assert.Equal(new byte[] { 10, 10, 10, 20, 20 }, _render);
        }

        [Fact]
        public void ScaleData_WritesAtTheScaledOriginAndZeroesTheRestOfTheBuffer()
        {
            byte[] _compressed = Filled(8, 0xFF);
            // Prefilling with 0xFF shows that every slot outside the placed run (indexes 2 to 5
            // here) is written as zero.
            _resizer.ScaleData(Source, _compressed, 2, 10, 2, 4);
            Assert.Equal(new byte[] { 0, 0, 5, 7, 8, 6, 0, 0 }, _compressed);

            byte[] _expanded = Filled(8, 0xFF);
            _resizer.ScaleData(new byte[] { 99, 10, 20, 99 }, _expanded, 1, 2, 1, 5);
            Assert.Equal(new byte[] { 0, 10, 10, 10, 20, 20, 0, 0 }, _expanded);
        }

        [Fact]
        public void BottomLock_WindowAboveTheSurface_LeavesThatShareOfTheDestinationBlank()
        {
            // Depth 10, zoom 40: the window starts at -15, so 15/40 of 20 samples (7) stay blank
            // and source 0..24 is compressed into the remaining 13 (runs of 2, then 1).
            byte[] _source = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            byte[] _dest = Filled(20, 0xFF);
            new BottomLockScaler().ScaleData(_source, _dest, 100, 40, 10);
            // Entries 7 to 18 are the odd values 1 to 23, the maxima of the pairs 0/1 through
            // 22/23. The last entry is 24 alone.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 24 }, _dest);
        }

        [Fact]
        public void RedrawBackBuffer_ScalesEachStoredPingToTheNewWindowAndSkipsOnlyPingsOutsideIt()
        {
            using (PaneHarness _p = new PaneHarness())
            {
                // Newest first, for the window 500..2500: a ping of 0..1500 fills the upper half only,
                // one of 0..400 lies above the window, and an overscan ping of 500..4500 fills it all.
                HistoryVisible _history = new HistoryVisible(10);
                int _samples = _p.Pane.SamplesPerDevicePing;
                _history.InsertPing(new SounderPing(null, 0, 4000, 500, true, Filled(_samples, 200)));
                _history.InsertPing(new SounderPing(null, 0, 400, 0, true, Filled(_samples, 200)));
                _history.InsertPing(new SounderPing(null, 0, 1500, 0, true, Filled(_samples, 200)));
                BottomScopeSonar _sonar = _p.Pane.usrScopeSonar;
                // Clears the surfaces first, so any pixel not drawn from a ping holds the
                // background colour.
                _sonar.SetSurfacesToBackgroundColor();
                typeof(SounderPaneForm).GetMethod("RedrawBackBuffer", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(_p.Pane, new object[] { _history, _sonar, 2000, 500 });

                Bitmap _buffer = PaneHarness.Field<Bitmap>(_sonar, "_backBuffer");
                int _head = PaneHarness.Field<int>(_sonar, "_head");
                int _height = _sonar.Height;
                // Height/4 lies in the window's upper half and 3/5 in its lower half. The column
                // after the head must differ between those two heights, while the column before
                // the head carries the same colour down to 3/5.
                Color _echo = _buffer.GetPixel((_head + 1) % _buffer.Width, _height / 4);
                Assert.NotEqual(_echo, _buffer.GetPixel((_head + 1) % _buffer.Width, _height * 3 / 5));
                Assert.Equal(_echo, _buffer.GetPixel((_head - 1 + _buffer.Width) % _buffer.Width, _height * 3 / 5));
            }
        }
    }
}
