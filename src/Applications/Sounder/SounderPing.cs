/*
 * Holds one sounder ping with its position, depth, range, range offset and overscan flag. The full
 * constructor copies the ping bytes into a new array, so later changes to the caller's buffer do
 * not alter the stored ping.
 */
using System;
using Torrimex.Navsuite.Applications.Common;

namespace Torrimex.Navsuite.Applications.Sounder
{
	public class SounderPing
	{
		public Position SPPosition;
		public int		SPDepth;
		public int		SPRange;
		public int		SPRangeOffset;
		public bool		SPIsOverscanOn;
		public byte[]	SPPingData;

		public SounderPing( Position prPosition, int prDepth, int prRange, int prRangeOffset, bool prIsOverscanOn, byte[] prPingData )
		{
			SPPosition		= prPosition;
			SPDepth			= prDepth;
			SPRange			= prRange;
			SPRangeOffset	= prRangeOffset;
			SPIsOverscanOn	= prIsOverscanOn;
			SPPingData		= new byte[prPingData.Length];
			Buffer.BlockCopy( prPingData, 0, SPPingData, 0, prPingData.Length );
		}

		public SounderPing()
		{
		}
	}
}
