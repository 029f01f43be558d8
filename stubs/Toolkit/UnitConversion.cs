// Stand-in for the navigation suite's unit conversion (Torrimex.Navsuite.Common.UnitConversion,
// Torrimex.Navsuite.Geo): the depth unit chosen in setting NAVSUITE_DEPTH_UNIT (Meters, Feet or
// Fathoms; default Meters) and the conversions between them.
using System;

namespace Torrimex.Navsuite.Common
{
    public enum DepthUnits
    {
        Meters,
        Feet,
        Fathoms
    }
}

namespace Torrimex.Navsuite.Common.UnitConversion
{
    public class Constants
    {
        public static class Conversion
        {
            public const double FeetPerMeter = 3.2808398950131;
            public const double FathomsPerMeter = 0.54680664916885;
        }
    }

    public interface IUnitConversionInformation
    {
        /// <summary>The unit's name: "Meters", "Feet" or "Fathoms".</summary>
        string CurrentDisplayUnit { get; }

        /// <summary>The unit's short form shown to the user: "m", "ft" or "fm".</summary>
        string CurrentDisplayUnitDisplayString { get; }
    }

    /// <summary>
    /// Published when the user picks another depth unit; handlers take the new unit.
    /// </summary>
    public class UnitsDepthChangedEventArgs : EventArgs
    {
        public UnitsDepthChangedEventArgs(DepthUnits prUnits)
        {
            Units = prUnits;
        }

        public DepthUnits Units { get; private set; }
    }

    public class NauticalFormatProvider
    {
        private static readonly NauticalFormatProvider _instance = new NauticalFormatProvider();
        private DepthUnitInformation _depth;

        private NauticalFormatProvider()
        {
            Initialize();
        }

        public static NauticalFormatProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Takes the depth unit from the setting again.
        /// </summary>
        public void Initialize()
        {
            DepthUnits _units = (DepthUnits)Enum.Parse(typeof(DepthUnits), AppSettingsHelper.GetSetting("NAVSUITE_DEPTH_UNIT", "Meters"), true);
            _depth = new DepthUnitInformation(_units);
        }

        /// <summary>
        /// The unit information of a quantity; this stand-in knows "Depth" only.
        /// </summary>
        public IUnitConversionInformation GetUnitInfo(string prQuantity)
        {
            if (prQuantity != "Depth")
            {
                throw new ArgumentException("Unknown quantity " + prQuantity);
            }
            return _depth;
        }

        private class DepthUnitInformation : IUnitConversionInformation
        {
            private readonly DepthUnits _units;

            public DepthUnitInformation(DepthUnits prUnits)
            {
                _units = prUnits;
            }

            public string CurrentDisplayUnit
            {
                get { return _units.ToString(); }
            }

            public string CurrentDisplayUnitDisplayString
            {
                get { return _units == DepthUnits.Meters ? "m" : _units == DepthUnits.Feet ? "ft" : "fm"; }
            }
        }
    }
}

namespace Torrimex.Navsuite.Geo
{
    using ConvertConstants = Torrimex.Navsuite.Common.UnitConversion.Constants;

    /// <summary>
    /// A depth, held in metres.
    /// </summary>
    public struct Depth
    {
        private readonly double _meters;

        private Depth(double prMeters)
        {
            _meters = prMeters;
        }

        public static Depth Meters(double prMeters)
        {
            return new Depth(prMeters);
        }

        public double InMeters
        {
            get { return _meters; }
        }

        public double InFeet
        {
            get { return _meters * ConvertConstants.Conversion.FeetPerMeter; }
        }

        public double InFathoms
        {
            get { return _meters * ConvertConstants.Conversion.FathomsPerMeter; }
        }
    }
}
