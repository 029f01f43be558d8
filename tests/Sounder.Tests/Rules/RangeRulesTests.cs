/*
 * Covers two range tables. RangeFinderNormalMeters steps up and down from any value. AutoRange
 * decides, from a run of pings, when to change range and to which step. AutoRange reads its depth
 * unit from the NAVSUITE_DEPTH_UNIT environment variable through InitializeNFP. So the constructor
 * sets Meters and reinitialises, a test may switch to Feet the same way, and Dispose restores the
 * value found at the start. Depths and ranges in pings are centimetres, while RangeCurrentUnits
 * follows the metre or foot table in use.
 */
using System;
using Torrimex.Navsuite.Applications.Sounder;
using Torrimex.Navsuite.SounderCommon;
using Xunit;

namespace Sounder.Tests.Rules
{
    public class RangeFinderRulesTests
    {
        private readonly RangeFinder _meters;

        public RangeFinderRulesTests()
        {
            TestEnvironment.Ensure();
            _meters = new RangeFinderNormalMeters();
        }

        [Fact]
        public void GetRangeStepped_BetweenSteps_StepsFromTheUpperStep()
        {
            // 9 lies between 8 and 10; the search lands on 10.
            Assert.Equal(12, _meters.GetRangeStepped(9, true, false));
            // Stepping down from the same point gives 8, the step below 10.
            Assert.Equal(8, _meters.GetRangeStepped(9, false, false));
        }

        [Fact]
        public void GetRangeStepped_AtOrPastTheTop_StaysOnTheLargestStep()
        {
            // Above the largest step, 1500 snaps to 1200 and neither direction leaves it; only
            // from exactly 1200 does stepping down reach 1000.
            Assert.Equal(1200, _meters.GetRangeStepped(1500, true, false));
            Assert.Equal(1200, _meters.GetRangeStepped(1500, false, false));
            Assert.Equal(1200, _meters.GetRangeStepped(1200, true, false));
            Assert.Equal(1000, _meters.GetRangeStepped(1200, false, false));
        }

        [Fact]
        public void GetRangeStepped_AtTheBottom_ClampsToZeroOnlyWhenAllowed()
        {
            // Without the third argument 3 is the floor: 0 snaps up to 3, and stepping up from
            // there gives 4.
            Assert.Equal(3, _meters.GetRangeStepped(3, false, false));
            Assert.Equal(3, _meters.GetRangeStepped(0, false, false));
            Assert.Equal(4, _meters.GetRangeStepped(0, true, false));

            // With the third argument set, zero sits below 3, so 3 steps down to 0 and 0 steps up
            // to 3.
            Assert.Equal(0, _meters.GetRangeStepped(3, false, true));
            Assert.Equal(0, _meters.GetRangeStepped(0, false, true));
            Assert.Equal(3, _meters.GetRangeStepped(0, true, true));
        }
    }

    public class AutoRangeRulesTests : IDisposable
    {
        private const string UnitVariable = "NAVSUITE_DEPTH_UNIT";
        private readonly string _savedUnit;
        private readonly AutoRange _autoRange = new AutoRange();

        public AutoRangeRulesTests()
        {
            TestEnvironment.Ensure();
            // The variable is process-wide, so the earlier value is kept for Dispose to restore.
            _savedUnit = Environment.GetEnvironmentVariable(UnitVariable);
            SetUnit("Meters");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(UnitVariable, _savedUnit);
            // Reinitialising after the restore puts AutoRange back on the earlier unit.
            _autoRange.InitializeNFP();
        }

        private void SetUnit(string prUnit)
        {
            Environment.SetEnvironmentVariable(UnitVariable, prUnit);
            _autoRange.InitializeNFP();
        }

        /// <summary>
        /// Each ping carries its depth and range in centimetres, at 50 kHz, with no samples.
        /// </summary>
        private static SounderPingEventArgs Ping(int prDepthCm, int prRangeCm)
        {
            return new SounderPingEventArgs(1, prDepthCm, 0, 0, 0, prRangeCm, 0,
                SounderPingFrequencys._50_Khz, false, new byte[0], null);
        }

        /// <summary>Sends prCount equal pings and returns the result of each.</summary>
        private bool[] Check(int prCount, int prDepthCm, int prRangeCm, RangeSounder prNewRange)
        {
            bool[] _results = new bool[prCount];
            for (int i = 0; i < prCount; i++)
            {
                // The same AutoRange instance serves every call, so its count of consecutive pings
                // carries across calls and across Check invocations.
                _results[i] = _autoRange.CheckAutoRange(Ping(prDepthCm, prRangeCm), prNewRange, 1.0);
            }
            return _results;
        }

        [Fact]
        public void CheckAutoRange_ChangesOnlyOnTheEighthConsecutiveOutOfBandPing()
        {
            // Range 20 m: the band is 11 m to 17 m; 19 m is above it.
            RangeSounder _newRange = new RangeSounder();
            // Seven out-of-band pings return false and leave the output Range at 0.
            Assert.Equal(new bool[7], Check(7, 1900, 2000, _newRange));
            Assert.Equal(0, _newRange.Range);

            Assert.True(_autoRange.CheckAutoRange(Ping(1900, 2000), _newRange, 1.0));
            // The eighth ping returns true and sets 3200 cm, the 32 m step above 20 m.
            Assert.Equal(3200, _newRange.Range);
            Assert.Equal(32, _newRange.RangeCurrentUnits);
            Assert.Equal("DBT m", _newRange.RangeUnitsDisplay);

            // The count restarts after a change, and an in-band ping resets it again.
            Assert.Equal(new bool[7], Check(7, 1900, 2000, _newRange));
            // An in-band 15 m ping returns false and resets the count, so seven more pings again
            // fall short.
            Assert.False(_autoRange.CheckAutoRange(Ping(1500, 2000), _newRange, 1.0));
            Assert.Equal(new bool[7], Check(7, 1900, 2000, _newRange));
            Assert.True(_autoRange.CheckAutoRange(Ping(1900, 2000), _newRange, 1.0));
        }

        [Fact]
        public void CheckAutoRange_BelowTheBand_PicksTheFirstStepWhose85PercentIsDeeper()
        {
            // 5 m in a 20 m range is below 55%; 6 * 0.85 = 5.1 > 5.
            RangeSounder _newRange = new RangeSounder();
            Check(7, 500, 2000, _newRange);
            Assert.True(_autoRange.CheckAutoRange(Ping(500, 2000), _newRange, 1.0));
            Assert.Equal(600, _newRange.Range);
            Assert.Equal(6, _newRange.RangeCurrentUnits);
        }

        [Fact]
        public void CheckAutoRange_DeeperThanEveryStepAtTheTopRange_ReportsNoChange()
        {
            // 1100 m is above 85% of 1200 m, but 1200 m is already the largest step.
            RangeSounder _newRange = new RangeSounder();
            // All eight pings return false and Range stays 0, because no larger step exists.
            Assert.Equal(new bool[8], Check(8, 110000, 120000, _newRange));
            Assert.Equal(0, _newRange.Range);
        }

        [Fact]
        public void CheckAutoRange_UnknownDepth_StepsUpAndWrapsToTheSmallestStepAtTheTop()
        {
            RangeSounder _newRange = new RangeSounder();
            Assert.Equal(new bool[7], Check(7, 0, 2000, _newRange));
            Assert.True(_autoRange.CheckAutoRange(Ping(0, 2000), _newRange, 1.0));
            // A depth of 0 counts as out of band; after eight such pings the range steps up one,
            // from 20 m to 32 m.
            Assert.Equal(3200, _newRange.Range);
            Assert.Equal(32, _newRange.RangeCurrentUnits);

            Check(7, 0, 120000, _newRange);
            Assert.True(_autoRange.CheckAutoRange(Ping(0, 120000), _newRange, 1.0));
            // From 1200 m, the largest step, the same rule wraps around to 300 cm, the 3 m bottom
            // step.
            Assert.Equal(300, _newRange.Range);
            Assert.Equal(3, _newRange.RangeCurrentUnits);
        }

        [Fact]
        public void Feet_SteppingConvertsThroughFeetAndZoomTruncatesTheCentimetres()
        {
            SetUnit("Feet");

            // 609 cm is 19.98 ft, i.e. the 20 ft step; one up is 32 ft = 975.36 cm.
            RangeSounder _normal = _autoRange.GetRangeSteppedNormal(609, true, false);
            Assert.Equal(32, _normal.RangeCurrentUnits);
            Assert.Equal(975, _normal.Range);
            Assert.Equal("DBT ft", _normal.RangeUnitsDisplay);

            // 457 cm is 15 ft; one zoom step up is 20 ft = 609.6 cm, truncated to 609.
            RangeSounder _zoom = _autoRange.GetRangeSteppedZoom(457, true);
            Assert.Equal(20, _zoom.RangeCurrentUnits);
            Assert.Equal(609, _zoom.Range);

            // 10 m in feet is 10 / 0.3048 = 32.8083989501, compared to nine decimals.
            Assert.Equal(32.808398950131, _autoRange.ConvertToCurrentUnits(10), 9);
        }
    }
}
