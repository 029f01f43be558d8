/*
 * Chooses sounder display ranges from fixed, ascending tables of whole-number steps in meters,
 * feet or fathoms. Each RangeFinder subclass only fills _RangeValues: normal tables start at 0,
 * zoom tables have no 0 entry. GetRangeStepped moves one step up or down a table. AutoRange reads
 * the current depth display unit from the shared NauticalFormatProvider, converts centimeter
 * values into that unit, picks a step and returns it, converted back to centimeters, in a
 * RangeSounder. CheckAutoRange proposes a new range only after eight consecutive pings call for
 * one.
 */
namespace Torrimex.Navsuite.Applications.Sounder
{
    using System;

    using Torrimex.Navsuite.SounderSubscriptionUDP;
    using Torrimex.Navsuite.TraceLoggingFilters;
    using Torrimex.Navsuite.Logging;
    using ConvertConstants = Torrimex.Navsuite.Common.UnitConversion.Constants;
    using UnitConversion = Torrimex.Navsuite.Common.UnitConversion;

    public abstract class RangeFinder
    {
        /// <summary>
        /// Each subclass constructor must fill this in ascending order, because GetRangeStepped's
        /// forward search relies on that order.
        /// </summary>
        protected int[] _RangeValues;
        /// <summary>
        /// Returns the table array itself rather than a copy, so writing to it changes the table.
        /// </summary>
        public int[] RangeValues
        {
            get
            {
                return _RangeValues;
            }
        }


        /// <summary>
        /// prCurrentValue is in the table's own units. The search finds the first step at or above
        /// the value and steps from that index. Example on the meters table with zero not allowed:
        /// 7 finds 8 at index 4, so an increment returns 10 and a decrement returns 6; a value of 8
        /// gives the same two results.
        /// </summary>
        public int GetRangeStepped(int prCurrentValue, bool prIsIncrement, bool prZeroAllowed)
        {
            lock (this)
            {
                int aReturnRangeValue;

                // In normal tables index 0 holds the 0 entry. Starting at 1 keeps both the search
                // and a decrement from ever reaching zero.
                int aMinDepthIndex = prZeroAllowed ? 0 : 1;

                int aCurrDepthIndex = aMinDepthIndex;
                for (; aCurrDepthIndex < _RangeValues.Length; aCurrDepthIndex++)
                {
                    if (_RangeValues[aCurrDepthIndex] >= prCurrentValue)
                        break;
                }

                // Values above the top step clamp to the top entry in either direction; for
                // example, 1500 on the meters table returns 1200.
                if (aCurrDepthIndex == _RangeValues.Length)			// The passed depth was too large
                {
                    aCurrDepthIndex--;
                    aReturnRangeValue = _RangeValues[aCurrDepthIndex];		// Return the largest depth value
                }
                else if (prIsIncrement)										// The passed depth was at a step or in-between two steps
                {
                    // At the last index, an increment stays at the maximum.
                    if (aCurrDepthIndex >= _RangeValues.Length - 1)				// If We were at the max index position for the array
                        aReturnRangeValue = _RangeValues[_RangeValues.Length - 1];	// Return the largest value in the array
                    else												// We were not yet maximized, return the next indexed array position
                        aReturnRangeValue = _RangeValues[aCurrDepthIndex + 1];
                }
                else										// The Depth must have been at or decremented
                {
                    // At the lowest permitted index, a decrement stays put. A value below that
                    // step also lands here: on the meters table without zero, 2 matches 3 at index
                    // 1 and a decrement returns 3.
                    if (aCurrDepthIndex == aMinDepthIndex)					// If we were at a minumum capacity return the minimum value in the array
                        aReturnRangeValue = _RangeValues[aCurrDepthIndex];
                    else												// We were not yet minimized, return the next indexed array position
                        aReturnRangeValue = _RangeValues[aCurrDepthIndex - 1];
                }

                return aReturnRangeValue;
            }
        }
    }

    public class RangeFinderNormalMeters : RangeFinder
    {
        public RangeFinderNormalMeters()
        {
            // Normal meter steps. Index 0 is the 0 entry, which GetRangeStepped skips unless zero
            // is allowed and which the auto-range searches never start from.
            _RangeValues = new int[] {
										0,		//  0
										3,		//  3
										4,		//  4
										6,		//  6
										8,		//  8
										10,		// 10
										12,		// 12
										16,		// 16
										20,		// 20
										32,		// 32
										40,		// 40
										56,		// 56
										80,		// 80
										100,	// 100
										120,	// 120
										160,	// 160
										200,	// 200
										300,	// 300
										500,	// 500
										600,	// 600
										800,	// 800
										1000,	// 1000
										1200	// 1200
									};
        }
    }
    public class RangeFinderNormalFeet : RangeFinder
    {
        public RangeFinderNormalFeet()
        {
            _RangeValues = new int[] {
										0,		//  0
										10,		// 10
										12,		// 12
										16,		// 16
										20,		// 20
										32,		// 32
										40,		// 40
										56,		// 56
										80,		// 80
										100,	// 100
										120,	// 120
										160,	// 160
										200,	// 200
										300,	// 300
										400,	// 400
										600,	// 600
										800,	// 800
										1000,	// 1000
										1600,	// 1600
										2000,	// 2000
										3200,	// 3200
										4000	// 4000
									};
        }
    }
    public class RangeFinderNormalFathoms : RangeFinder
    {
        public RangeFinderNormalFathoms()
        {
            _RangeValues = new int[] {
										0,		//  0
										2,		//  2
										3,		//  3
										4,		//  4
										5,		//  5
										6,		//  6
										8,		//  8
										10,		// 10
										12,		// 12
										16,		// 16
										20,		// 20
										32,		// 32
										40,		// 40
										56,		// 56
										80,		// 80
										100,	// 100
										120,	// 120
										160,	// 160
										200,	// 200
										300,	// 300
										400,	// 400
										600		// 600
									};
        }
    }
    public class RangeFinderZoomMeters : RangeFinder
    {
        public RangeFinderZoomMeters()
        {
            // Zoom tables have no 0 entry, so zoom stepping starts at index 0.
            _RangeValues = new int[] {
										1,	//  1
										2,	//  2
										3,	//  3
										4,	//  4
										5,	//  5
										7,	//  7
										10,	// 10
										15,	// 15
										20,	// 20
										25,	// 25
										50	// 50
									};
        }
    }
    public class RangeFinderZoomFeet : RangeFinder
    {
        public RangeFinderZoomFeet()
        {
            _RangeValues = new int[] {	
										3,	//  3
										6,	//  6
										9,	//  9
										12,	// 12
										15,	// 15
										20,	// 20
										30,	// 30
										50,	// 50
										75, // 75
										100,// 100
										150	// 150
									};
        }
    }
    public class RangeFinderZoomFathoms : RangeFinder
    {
        public RangeFinderZoomFathoms()
        {
            _RangeValues = new int[] {
										1,	//  1
										2,	//  2
										3,	//  3
										4,	//  4
										5,	//  5
										7,	//  7
										10,	// 10
										15,	// 15
										20,	// 20
										25,	// 25
										50	// 50
									};
        }
    }

	/// <summary>
	/// Result holder: Range is in centimeters, RangeCurrentUnits is the same range as a whole
	/// number in the current display unit, and RangeUnitsDisplay is the label from
	/// GetUnitDisplayString.
	/// </summary>
	public class RangeSounder
	{
		public int RangeCurrentUnits;
		public int Range;
		public string RangeUnitsDisplay;
	}
    

    public class AutoRange
    {
        /// <summary>
        /// Shared static trace filter; CheckAutoRange writes the unknown-depth message to it.
        /// </summary>
        public static TraceLogFilter _TraceLogFilter = TraceLogFilters.SounderAutoRange;

        /// <summary>
        /// The depth band, as fractions of the tested range, inside which the range is kept. A
        /// depth above 85% or below 55% counts toward a change.
        /// </summary>
        const double AUTO_RANGE_MAX = 0.85;	// (85% of max range)
        const double AUTO_RANGE_MIN = 0.55;	// (55% of max range)
        /// <summary>
        /// Converts meters to centimeters, the unit of Range and Depth in these calculations.
        /// </summary>
        const float CENT_PER_METER = 100.0f;

        /// <summary>
        /// myCount must exceed this value, so the eighth consecutive qualifying ping triggers a
        /// change.
        /// </summary>
        const int HYSTERISIS = 7;
        /// <summary>
        /// Per-instance run length of pings that call for a change. It is reset to 0 by an in-band
        /// ping or whenever the threshold is reached.
        /// </summary>
        int myCount;

        #region Constructors

        public AutoRange()
        {
        }
        #endregion


        /// <summary>
        /// prArgs.Range and prArgs.Depth are in centimeters, and the overscan factor scales the
        /// range before the band test. The method returns true and fills prNewRange only when it
        /// proposes a change; otherwise prNewRange is untouched. Example: Range 1000, factor 1.0
        /// and Depth 900 exceed 850, so the ping counts; on the eighth such ping in meters,
        /// GetRangeAuto picks 12 m and prNewRange.Range becomes 1200.
        /// </summary>
        public bool CheckAutoRange(Torrimex.Navsuite.SounderCommon.SounderPingEventArgs prArgs, RangeSounder prNewRange, double prOverScanFactor)
        {
            bool aResult = false;
            double aTestRange = prArgs.Range * prOverScanFactor;

            RangeSounder aRange = new RangeSounder();

            // A zero or negative depth is treated as no depth and takes the unknown-depth branch.
            if (prArgs.Depth > 0)
            {
                if (prArgs.Depth > aTestRange * AUTO_RANGE_MAX
                    || prArgs.Depth < aTestRange * AUTO_RANGE_MIN)
                {
                    myCount++;
                    if (myCount > HYSTERISIS)
                    {
                        myCount = 0;

                        GetRangeAuto(aRange, prArgs.Depth, aTestRange);

                        // If the chosen step equals the tested range, no change is reported,
                        // although the counter has already restarted.
                        if (aRange.Range != aTestRange)
                        {
                            aResult = true;
                            prNewRange.Range = aRange.Range;
                            prNewRange.RangeCurrentUnits = aRange.RangeCurrentUnits;
                            prNewRange.RangeUnitsDisplay = aRange.RangeUnitsDisplay;
                        }
                    }
                }
                else
                {
                    // Only an in-band ping breaks the run.
                    myCount = 0;
                }
            }
            else
            {
                // Unknown-depth pings share the counter with out-of-band pings, so a mixed run of
                // the two also reaches the threshold.
                myCount++;
                if (myCount > HYSTERISIS)
                {
                    myCount = 0;

                    // Works from the unscaled prArgs.Range and always reports a change, so the
                    // range moves on each time the threshold is reached without a depth.
                    GetRangeAutoForUnknownDepth(aRange, prArgs.Range);

                    aResult = true;

                    prNewRange.Range = aRange.Range;
                    prNewRange.RangeCurrentUnits = aRange.RangeCurrentUnits;
                    prNewRange.RangeUnitsDisplay = aRange.RangeUnitsDisplay;

                    // TraceLogging
                    _TraceLogFilter.WriteLine(System.Diagnostics.TraceLevel.Info, string.Format("Depth is unknown, trying with range = {0}", prNewRange.Range));
                }
            }

            return aResult;
        }


        /// <summary>
        /// Moves an unknown-depth search up the normal table from index 1 and wraps to the smallest
        /// nonzero step past the top. Example in meters: 1000 cm is 10 m, the first step above 10
        /// is 12, so the result is 1200 cm; at 1200 m or more it returns 3 m, which is 300 cm.
        /// </summary>
        private void GetRangeAutoForUnknownDepth(RangeSounder prNewRange, int prRange)
        {
			int aNewRange = 0;
			double aRangeDouble;
			string aUnits = GetUnits();
			RangeFinder aRangingWrapper;
			// Any unit string other than the three listed falls back to meters.
			switch (aUnits)
			{
			case "Meters":
				aRangingWrapper = new RangeFinderNormalMeters();
				aRangeDouble = prRange/100d;
				aNewRange = (int)Math.Round(aRangeDouble);
				break;
			case "Feet":
				aRangingWrapper = new RangeFinderNormalFeet();
				aRangeDouble = prRange/100d*ConvertConstants.Conversion.FeetPerMeter;
				aNewRange = (int)Math.Round(aRangeDouble);
				break;
			case "Fathoms":
				aRangingWrapper = new RangeFinderNormalFathoms();
				aRangeDouble = prRange/100d*ConvertConstants.Conversion.FathomsPerMeter;
				aNewRange = (int)Math.Round(aRangeDouble);
				break;
			default:
				aRangingWrapper = new RangeFinderNormalMeters();
				aRangeDouble = prRange/100d;
				aNewRange = (int)Math.Round(aRangeDouble);
				break;
			}

            int aMaxArrayIndex = aRangingWrapper.RangeValues.Length - 1;
            // At or above the top step the search wraps to index 1, so it cycles instead of
            // sticking at the maximum.
            if (aNewRange >= aRangingWrapper.RangeValues[aMaxArrayIndex])   // The passed depth was larger than the max step
            {
                // Send the second lowest depth value for the range type
                aNewRange = aRangingWrapper.RangeValues[1];
            }
            else
            {
                int aArrayMinIndex = 1;
                // Finds the first step strictly greater than the current value. The loop stops
                // before the last index, which is used if nothing earlier matched, so the result
                // never exceeds the top step.
                for (; aArrayMinIndex < aMaxArrayIndex; aArrayMinIndex++)
                {
                    if (aRangingWrapper.RangeValues[aArrayMinIndex] > aNewRange)
                        break;
                }

                aNewRange = aRangingWrapper.RangeValues[aArrayMinIndex];
            }

            int aRangeCurrentUnits = aNewRange;
            int aRangeCentimeters = ConvertCurrentUnitsToCentimeters(aRangeCurrentUnits);
            prNewRange.Range = aRangeCentimeters;
            prNewRange.RangeCurrentUnits = aRangeCurrentUnits;
            prNewRange.RangeUnitsDisplay = GetUnitDisplayString();
        }

        /// <summary>
        /// Picks the first normal-table step, from index 1, whose 85% exceeds the rounded depth.
        /// Example in meters: 900 cm rounds to 9 m; step 10 gives 8.5 and step 12 gives 10.2, so
        /// the result is 12 m, or 1200 cm. A depth beyond every tested step takes the last entry,
        /// which the loop never tests.
        /// </summary>
        private void GetRangeAuto(RangeSounder prNewRange, int prDepth, double prRange)
        {
            int aArrayIndex;
			int aNewRange = 0;
			int aDepthInt;
			double aDepthDouble;
			double aCheckDepth;
			string aUnits = GetUnits();
			RangeFinder aRangingWrapper;
			switch (aUnits)
			{
			case "Meters":
				aRangingWrapper = new RangeFinderNormalMeters();
				aDepthDouble = prDepth/100d;
				aDepthInt = (int)Math.Round(aDepthDouble);
				break;
			case "Feet":
				aRangingWrapper = new RangeFinderNormalFeet();
				aDepthDouble = prDepth/100d*ConvertConstants.Conversion.FeetPerMeter;
				aDepthInt = (int)Math.Round(aDepthDouble);
				break;
			case "Fathoms":
				aRangingWrapper = new RangeFinderNormalFathoms();
				aDepthDouble = prDepth/100d*ConvertConstants.Conversion.FathomsPerMeter;
				aDepthInt = (int)Math.Round(aDepthDouble);
				break;
			default:
				aRangingWrapper = new RangeFinderNormalMeters();
				aDepthDouble = prDepth/100d;
				aDepthInt = (int)Math.Round(aDepthDouble);
				break;
			}
			for (aArrayIndex = 1; aArrayIndex < aRangingWrapper.RangeValues.Length-1; aArrayIndex++)
			{
                aCheckDepth = aRangingWrapper.RangeValues[aArrayIndex];
                if (aCheckDepth * AUTO_RANGE_MAX > aDepthInt)
                    break;
			}
			aNewRange = aRangingWrapper.RangeValues[aArrayIndex];

            int aRangeCurrentUnits = aNewRange;
            int aRangeCentimeters = ConvertCurrentUnitsToCentimeters(aRangeCurrentUnits);
            prNewRange.Range = aRangeCentimeters;
            prNewRange.RangeCurrentUnits = aRangeCurrentUnits;
            prNewRange.RangeUnitsDisplay = GetUnitDisplayString();
        }

		/// <summary>
		/// prCurrentValue is in centimeters. It is rounded to whole display units, stepped on the
		/// normal table and converted back with rounding. Example in meters: 750 cm rounds to 8 m,
		/// because 7.5 rounds to the even neighbour, and an increment gives 10 m, or 1000 cm.
		/// </summary>
		public RangeSounder GetRangeSteppedNormal(int prCurrentValue, bool prIsIncrement, bool prZeroAllowed)
		{
			RangeSounder aResult = new RangeSounder();
			
			RangeFinder aRangingWrapper;
			int aCurrentRangeInReportingUnits;
			int aReturnRangeInReportingUnits;
			int aReturnRangeCentimeters;
			double aRangeDouble;
			string aUnits = GetUnits();
			switch (aUnits)
			{
			case "Meters":
				aRangingWrapper = new RangeFinderNormalMeters();
				aRangeDouble = prCurrentValue/100d;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			case "Feet":
				aRangingWrapper = new RangeFinderNormalFeet();
				aRangeDouble = prCurrentValue/100d*ConvertConstants.Conversion.FeetPerMeter;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			case "Fathoms":
				aRangingWrapper = new RangeFinderNormalFathoms();
				aRangeDouble = prCurrentValue/100d*ConvertConstants.Conversion.FathomsPerMeter;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			default:
				aRangingWrapper = new RangeFinderNormalMeters();
				aRangeDouble = prCurrentValue/100d;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			}

			aReturnRangeInReportingUnits = aRangingWrapper.GetRangeStepped(aCurrentRangeInReportingUnits, prIsIncrement, prZeroAllowed);

			aReturnRangeCentimeters = ConvertCurrentUnitsToCentimeters(aReturnRangeInReportingUnits);
			aResult.Range = aReturnRangeCentimeters;
			aResult.RangeCurrentUnits = aReturnRangeInReportingUnits;
			aResult.RangeUnitsDisplay = GetUnitDisplayString(); 

			return aResult;
		}

		/// <summary>
		/// Same as normal stepping on the zoom tables, which have no zero step, so index 0 is used.
		/// </summary>
		public RangeSounder GetRangeSteppedZoom(int prCurrentValue, bool prIsIncrement)
		{
			RangeSounder aResult = new RangeSounder();

			RangeFinder aRangingWrapper;
			int aCurrentRangeInReportingUnits;
			int aReturnRangeInReportingUnits;
			int aReturnRangeCentimeters;
			double aRangeDouble;
			string aUnits = GetUnits();
			switch (aUnits)
			{
			case "Meters":
				aRangingWrapper = new RangeFinderZoomMeters();
				aRangeDouble = prCurrentValue/100d;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			case "Feet":
				aRangingWrapper = new RangeFinderZoomFeet();
				aRangeDouble = prCurrentValue/100d*ConvertConstants.Conversion.FeetPerMeter;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			case "Fathoms":
				aRangingWrapper = new RangeFinderZoomFathoms();
				aRangeDouble = prCurrentValue/100d*ConvertConstants.Conversion.FathomsPerMeter;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			default:
				aRangingWrapper = new RangeFinderZoomMeters();
				aRangeDouble = prCurrentValue/100d;
				aCurrentRangeInReportingUnits = (int)Math.Round(aRangeDouble);
				break;
			}

			aReturnRangeInReportingUnits = aRangingWrapper.GetRangeStepped(aCurrentRangeInReportingUnits, prIsIncrement, true);
			// Converts back to centimeters inline with a cast that truncates toward zero, whereas
			// ConvertCurrentUnitsToCentimeters rounds.
			switch (aUnits)
			{
			case "Meters":
				aReturnRangeCentimeters = (int)(aReturnRangeInReportingUnits * CENT_PER_METER);
				break;
			case "Feet":
				aReturnRangeCentimeters = (int)(aReturnRangeInReportingUnits / ConvertConstants.Conversion.FeetPerMeter * CENT_PER_METER);
				break;
			case "Fathoms":
				aReturnRangeCentimeters = (int)(aReturnRangeInReportingUnits / ConvertConstants.Conversion.FathomsPerMeter * CENT_PER_METER);
				break;
			default:
				aReturnRangeCentimeters = (int)(aReturnRangeInReportingUnits * CENT_PER_METER);
				break;
			}

			aResult.RangeCurrentUnits = aReturnRangeInReportingUnits;
			aResult.Range = aReturnRangeCentimeters;
			aResult.RangeUnitsDisplay = GetUnitDisplayString(); 

			return aResult;
		}

		/// <summary>
		/// Builds the label from the fixed "DBT " prefix and the provider's current depth display
		/// string.
		/// </summary>
		public string GetUnitDisplayString()
		{
			string aReturnUnitsString;
			string aDBT = "DBT ";
			UnitConversion.NauticalFormatProvider aNFP = UnitConversion.NauticalFormatProvider.Instance;
			UnitConversion.IUnitConversionInformation aConvertInfoDepth;
			aConvertInfoDepth = aNFP.GetUnitInfo("Depth");
			aReturnUnitsString = aDBT + aConvertInfoDepth.CurrentDisplayUnitDisplayString;

			return aReturnUnitsString;
		}

		/// <summary>
		/// Returns the provider's current depth display unit name. Every caller switches on
		/// "Meters", "Feet" and "Fathoms" and treats anything else as meters.
		/// </summary>
		private string GetUnits()
		{
			string aReturnUnitsString;

			UnitConversion.NauticalFormatProvider aNFP = UnitConversion.NauticalFormatProvider.Instance;
			UnitConversion.IUnitConversionInformation aConvertInfoDepth;
			aConvertInfoDepth = aNFP.GetUnitInfo("Depth");
			aReturnUnitsString = aConvertInfoDepth.CurrentDisplayUnit;

			return aReturnUnitsString;
		}

		/// <summary>
		/// Takes meters, wraps them as a Geo.Depth and returns the value in the current display
		/// unit, or in meters for an unknown unit.
		/// </summary>
		public double ConvertToCurrentUnits(double prDepthValue)
		{
			double aReturnValue;
            Torrimex.Navsuite.Geo.Depth aDepth = Torrimex.Navsuite.Geo.Depth.Meters(prDepthValue);
			string aUnits = GetUnits();
			switch (aUnits)
			{
			case "Meters":
				aReturnValue = aDepth.InMeters;
				break;
			case "Feet":
				aReturnValue = aDepth.InFeet;
				break;
			case "Fathoms":
				aReturnValue = aDepth.InFathoms;
				break;
			default:
				aReturnValue = aDepth.InMeters;
				break;
			}

			return aReturnValue;
		}

		/// <summary>
		/// prValue is in the current display unit. Math.Round rounds a midpoint to the even
		/// neighbour, so 0.5 cm becomes 0 before the cast.
		/// </summary>
		public int ConvertCurrentUnitsToCentimeters(double prValue)
		{
			double aResult;
			string aUnits = GetUnits();
			switch (aUnits)
			{
			case "Meters":
				aResult = prValue * CENT_PER_METER;
				break;
			case "Feet":
				aResult = prValue / ConvertConstants.Conversion.FeetPerMeter * CENT_PER_METER;
				break;
			case "Fathoms":
				aResult = prValue / ConvertConstants.Conversion.FathomsPerMeter * CENT_PER_METER;
				break;
			default:
				aResult = prValue * CENT_PER_METER;
				break;
			}
			aResult = Math.Round(aResult);


			return (int)aResult;
		}

		/// <summary>
		/// Initializes the shared NauticalFormatProvider singleton that GetUnits and
		/// GetUnitDisplayString read.
		/// </summary>
		public void InitializeNFP()
		{
			UnitConversion.NauticalFormatProvider aNFP = UnitConversion.NauticalFormatProvider.Instance;
			aNFP.Initialize();
		}
	}
}
