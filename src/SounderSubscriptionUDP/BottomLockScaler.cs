using System;
using Torrimex.Navsuite.Applications.Sounder;

namespace Torrimex.Navsuite.SounderSubscriptionUDP
{
    /// <summary>
    /// Cuts the part of a sounder trace around the bottom and stretches it to fill the display
    /// buffer.
    /// </summary>
    internal class BottomLockScaler
    {
        /// <summary>
        /// The window reaches 0.625 of the zoom range above the depth and 0.375 below it, so the
        /// two parts add up to the whole zoom range.
        /// </summary>
        protected const double DEPTH_MIN_MULTIPLIER = 0.625;
        protected const double DEPTH_MAX_MULTIPLIER = 0.375;
        private const double SpeedOfSoundInWater = 1463.04;
        private const double SampleRate = 0.000025;
        private const double CmPerSample = 1.8288;
        /// <summary>
        /// About 0.5468 samples per cm, since each sample covers 1.8288 cm.
        /// </summary>
        private const double SamplePerCm = 1 / CmPerSample;

        private int lastGoodDepth;

        SounderResizer resizer = new SounderResizer();
        
        /// <summary>
        /// Depths and ranges share one unit, and the source buffer covers prSourceRange of them.
        /// prZoomRange must not be zero, because it is used as a divisor below.
        /// </summary>
        public void ScaleData( byte[] prSourceData, byte[] prDestData, int prSourceRange, int prZoomRange, int prDepth)
        {
            int destDepthOffset;
            double sourceMinOffset, sourceMaxOffset;
            double sourceStartOffset, sourceEndOffset;
            double destResizeLength, sourceResizeLength;

            // symethrical with bottom as centre
            sourceMinOffset = prDepth - prZoomRange * DEPTH_MIN_MULTIPLIER;
            sourceMaxOffset = prDepth + prZoomRange * DEPTH_MAX_MULTIPLIER;

            // When the window starts above the surface, the destination is left blank for that
            // share and the copy starts at the first source sample. For example a depth of 100
            // with a zoom of 400 gives a start of -150, so 150/400 of the destination stays empty.
            if (sourceMinOffset < 0)
            {
                sourceStartOffset = 0;
                destDepthOffset = (int)((Math.Abs(sourceMinOffset) * prDestData.Length) / prZoomRange);
                sourceEndOffset = (int)(((prZoomRange + sourceMinOffset) * prSourceData.Length) / prSourceRange);
            }
            else
            {
                destDepthOffset = 0;
                sourceStartOffset = prSourceData.Length * sourceMinOffset / prSourceRange;
                sourceEndOffset = prSourceData.Length * sourceMaxOffset / prSourceRange;
            }

            sourceResizeLength = sourceEndOffset - sourceStartOffset;
            destResizeLength = prDestData.Length - destDepthOffset;

            resizer.ScaleData(prSourceData, prDestData, (int)sourceStartOffset, (int)sourceResizeLength, destDepthOffset, (int)destResizeLength);
        }

        /// <summary>
        /// Centres the window on the depth, so zoomDepth is the top of the window. A depth of 0
        /// means no bottom was found, and the last good depth is used instead.
        /// </summary>
        public void ScaleData(byte[] rawData, int rawDataCount, int depth, int range, byte[] outputData)
        {
            int zoomDepth;

            // Set the desired depth to display around as the middle of the configured range
            if (depth == 0)
            {
                // No bottom has been seen yet, so the window starts at the surface.
                if (lastGoodDepth == 0)
                {
                    zoomDepth = 0;
                }
                else
                {
                    zoomDepth = (lastGoodDepth - (range / 2));
                }
            }
            else
            {
                zoomDepth = (depth - (range / 2));
                lastGoodDepth = depth;
            }

            // For example a depth of 1000 cm with a range of 400 cm gives a start of 800 cm, which
            // is about 437 samples, and a range of about 218 samples.
            int zoomDepthInSamples = (int)(zoomDepth * SamplePerCm);
            int zoomRangeInSamples = (int)(range * SamplePerCm);

            // Initialise the start and stop indices which will be used to select the data which will be displayed
            int outputStart = 0;    // Depending on the width of the output array this start may need to be adjusted (because we want the select depth in the middle)
            int outputEnd = outputData.Length;  // Depending on the width of the output array this end may need to be adjusted (because we want the select depth in the middle)
            int rawStart = zoomDepthInSamples;
            int rawEnd = zoomDepthInSamples + zoomRangeInSamples;
			
			// Ensure that we can handle the situation where the data sizes are not the same
			double scalingFactor = (double)outputData.Length / zoomRangeInSamples;
			
			// Check for the case when the depth is too small, and also the range is smaller than the specified range,
			// and select the beginning of the buffer in that case.
			if (rawStart < 0)
			{
				// The skipped part of the output is in proportion to how far the window starts
				// above the surface.
				outputStart = (int)(-zoomDepthInSamples * scalingFactor);
				rawStart = 0;
			}
			
			if (rawEnd > rawDataCount)
			{
				// When the window runs past the end of the raw data, the output is cut short in
				// proportion, so the scale stays the same.
				outputEnd = outputData.Length - (int)((rawEnd - rawDataCount) * scalingFactor);
				rawEnd = rawDataCount;
			}
			
            // Perform the data zooming
            this.resizer.ScaleData(rawData, outputData, rawStart, rawEnd - rawStart, outputStart, outputEnd - outputStart); 
        }
    }
}
