/*
 * Rescales a run of ping samples to another length. Compress shrinks by keeping the largest sample
 * of each group of source samples, and Expand stretches by repeating source samples; both step
 * with an integer remainder instead of a fractional ratio. GetRenderData picks one by comparing
 * output length with source size, while ScaleData also copies equal sizes straight across and
 * stages its result in a temporary buffer. Exceptions go to the trace log and are not rethrown, so
 * a failed call leaves its output partly written or unchanged.
 */
using System;
using Torrimex.Navsuite.Logging;
using System.Diagnostics;

namespace Torrimex.Navsuite.Applications.Sounder
{
	public class SounderResizer
	{
		public SounderResizer()
		{
		}

		/// <summary>
		/// Gets ping data in the native resolution of the sonar.
		/// </summary>
		/// <param name="prPingData"></param>
		/// <param name="prRenderData"></param>
		/// <param name="prSourceOrigin"></param>
		/// <param name="prSourceSize"></param>
		public void GetRenderData(byte[] prPingData, byte[] prRenderData, int prSourceOrigin, int prSourceSize)
		{
			try
			{
				// Equal sizes go to Expand, which then copies exactly one source sample per output
				// sample.
				if (prRenderData.Length < prSourceSize)
				{
					Compress(prPingData, prRenderData, prSourceOrigin, 0, prSourceSize, prRenderData.Length);
				}
				else
				{
					Expand(prPingData, prRenderData, prSourceOrigin, 0, prSourceSize, prRenderData.Length);
				}
			}
			catch (Exception eX)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Error, "EXCEPTION in GetRenderData: " + eX.Message);
			}
		}

		/// <summary>
		/// Gets ping data anchored on the bottom.
		/// </summary>
		/// <param name="prPingData"></param>
		/// <param name="prSourceSize"></param>
		/// <param name="prRenderData"></param>
		public void GetRenderDataBottomLock(byte[] prPingData, int prSourceSize, byte[] prRenderData)
		{
			try
			{
				// The window starts halfway into the source size, so prPingData must hold at least
				// one and a half times prSourceSize samples; for 1200 it reads samples 600 to
				// 1799.
				int lOrigin = prSourceSize / 2;
				GetRenderData(prPingData, prRenderData, lOrigin, prSourceSize);
			}
			catch (Exception eX)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Error, "EXCEPTION in GetRenderDataBottomLock: " + eX.Message);
			}
		}

		public void ScaleData(byte[] prOriginalData, byte[] prScaledData, int prOriginalOrigin, int prOriginalSize, int prScaledOrigin, int prScaledSize)
		{
			try
			{
				if (prScaledSize == prOriginalSize)
				{
					Buffer.BlockCopy(prOriginalData, prOriginalOrigin, prScaledData, prScaledOrigin, prScaledSize);
				}
				else if (prScaledSize < prOriginalSize)
				{
					// The temporary buffer keeps its first prScaledOrigin bytes at zero with the
					// scaled samples after them, and is copied whole to the start of prScaledData.
					byte[] lData = new byte[prScaledSize + prScaledOrigin];
					Compress(prOriginalData, lData, prOriginalOrigin, prScaledOrigin, prOriginalSize, prScaledSize);

					// Copy Scaled Ping Data into the Subscriber supplied buffer
					Buffer.BlockCopy(lData, 0, prScaledData, 0, lData.Length);
					// Any tail of the caller's buffer beyond the scaled data is zeroed so it
					// carries nothing from an earlier ping.
					if (prScaledData.Length - lData.Length > 0)
					{
						Array.Clear(prScaledData, lData.Length, prScaledData.Length - lData.Length);
					}
				}
				else
				{
					byte[] lData = new byte[prScaledSize + prScaledOrigin];
					Expand(prOriginalData, lData, prOriginalOrigin, prScaledOrigin, prOriginalSize, prScaledSize);

					// Copy Scaled Ping Data into the Subscriber supplied buffer
					Buffer.BlockCopy(lData, 0, prScaledData, 0, lData.Length);
					if (prScaledData.Length - lData.Length > 0)
					{
						Array.Clear(prScaledData, lData.Length, prScaledData.Length - lData.Length);
					}
				}
			}
			catch (Exception eX)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Exception in ScaleData: " + eX.Message +" "+ DateTime.Now);
			}
		}

		/// <summary>
		/// lRemainder gains prDestSize per source sample read; once it reaches prSourceSize the
		/// group's maximum is written and prSourceSize is taken off. With 5 source and 2 output
		/// samples it runs 2, 4, 6, so output 0 is the max of samples 0 to 2, then 3, 5 gives the
		/// max of samples 3 and 4. An output of one sample or less is left unwritten.
		/// </summary>
		private void Compress( byte[] prSource, byte[] prDest, int prSourceOrigin, int prDestOrigin, int prSourceSize, int prDestSize )
		{
			int lSourceSize		= prSourceSize;
			int lDestSize		= prDestSize;
			int lSourceIndex	= prSourceOrigin;
			int lDestIndex		= prDestOrigin;
			int lRemainder		= 0;
			int lDestLast		= prDestSize + prDestOrigin;
			byte lDataMax		= 0;
        
			if ( prDestSize <= 1 )
				return;

			try
			{
				do
				{
					lDataMax = 0;

					do
					{
						byte lPingData = prSource[lSourceIndex++];

						if ( lPingData > lDataMax )
							lDataMax = lPingData;
					
						lRemainder += lDestSize;
					}
					while ( lRemainder < lSourceSize );

					lRemainder -=  lSourceSize;
					prDest[lDestIndex++] = lDataMax;
				}
				while ( lDestIndex < lDestLast );
			}
			catch (Exception eX)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Exception in Compress: " + eX.Message +" "+ DateTime.Now);
			}
			
		}

		/// <summary>
		/// Each output copies the current source sample; lRemainder gains prSourceSize per output
		/// and the source index advances once it reaches prDestSize. With 2 source and 5 output
		/// samples it runs 2, 4, 6 to 1, 3, 5 to 0, giving s0, s0, s0, s1, s1.
		/// </summary>
		private void Expand( byte[] prSource, byte[] prDest, int prSourceOrigin, int prDestOrigin, int prSourceSize, int prDestSize )
		{
			int lSourceSize		= prSourceSize;
			int lDestSize		= prDestSize;
			int lSourceIndex	= prSourceOrigin;
			int lDestIndex		= prDestOrigin;
			int lRemainder		= 0;
			int lDestLast		= prDestSize + prDestOrigin;

			if ( prDestSize <= 1 )
				return;

			try
			{
				do
				{
					if ( (lRemainder = lRemainder + lSourceSize) < lDestSize )
					{
						prDest[lDestIndex]	= prSource[lSourceIndex];
					}
					else
					{
						lRemainder  -= lDestSize;
						prDest[lDestIndex]	 = prSource[lSourceIndex++];
					}
				}
				while ( ++lDestIndex < lDestLast );
			}
			catch (Exception eX)
			{
				TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Exception in Expand: " + eX.Message +" "+ DateTime.Now);
			}
		}

	}

}
