/*
 * Groups sounder value types: a Fish holder of depth and size, and enums for user options such as
 * palette, display mode, frequency, pulse settings, scroll speed and view tabs. The nested types
 * only hold values. Every enum gives each member an explicit number starting at 0, so the numbers
 * stay the same if members are reordered.
 */
namespace Torrimex.Navsuite.Applications.Sounder
{
    public class SounderCommon
    {
        /// <summary>
        /// Plain holder for two integers, Depth and Size, with no unit or range checks.
        /// </summary>
        public class Fish
        {
            private int _depth;
            private int _size;
            public int Depth
            {
                get { return _depth; }
                set { _depth = value; }
            }
            public int Size
            {
                get { return _size; }
                set { _size = value; }
            }
        }


        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum AScopeOptions
        {
            Off = 0,
            Standard = 1,
            Advanced = 2
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum ColorPaletteOptions
        {
            Blue = 0,
            Black = 1,
            White = 2,
            Vivid = 3
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum DepthDisplayOptions
        {
            Off = 0,
            Small = 1,
            Large = 2
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum DisplayModeOptions
        {
            Standard = 0,
            SonarZoom = 1,
            SonarBottom = 2,
            SplitScreen = 3
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum FishFilterOptions
        {
            Small = 0,
            Medium = 1,
            Large = 2
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum FrequencyOptions
        {
            /// <summary>
            /// The member names are labels, not frequency values: KHz200 is 0, KHz50 is 1 and Mixed
            /// is 2.
            /// </summary>
            KHz200 = 0,
            KHz50 = 1,
            Mixed = 2
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum ModeOptions
        {
            Manual = 0,
            AutoUnderway = 1,
            AutoFishing = 2
        }

        /// <summary>
        /// OnOffOptions and StatesOnOff have identical members and values but are separate types,
        /// so converting between them needs a cast.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum OnOffOptions
        {
            Off = 0,
            On = 1
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum PulseLengthOptions
        {
            /// <summary>
            /// Auto is 0 here and in PulsePowerOptions, so it is the default value of any
            /// uninitialized field of either type.
            /// </summary>
            Auto = 0,
            Short = 1,
            Medium = 2,
            Long = 3
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum PulsePowerOptions
        {
            Auto = 0,
            Low = 1,
            Medium = 2,
            High = 3
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum ScrollSpeedOptions
        {
            /// <summary>
            /// Members run from fastest to slowest, with Pause last at 5, so the numeric values
            /// rank the speeds.
            /// </summary>
            VeryFast = 0,
            Fast = 1,
            Medium = 2,
            Slow = 3,
            VerySlow = 4,
            Pause = 5
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum StatesOnOff
        {
            Off = 0,
            On = 1
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum ViewTabOptions
        {
            Basic = 0,
            GainZoom = 1,
            Settings = 2,
            Testing = 3
        }
    }
}
