using System;
using System.Collections;
using Torrimex.Navsuite.SounderCommon;

namespace Torrimex.Navsuite.Applications.Sounder
{
	public class PingDataAccumulator
	{
		protected const int FISH_ARRAY_SIZE = 10;


		protected double	   myAutoGainMaxCount;
		protected double	   myAutoGainMinCount;
		protected int		   myAutoGainOffset;
		protected int		   myAutoGainPingCount;
		protected int		   myPingDataLength;
		protected bool		   myDoInit			= false;
		protected double       myGainCalc;
		protected bool		   myMixToggle      = false;

		protected int		   _scrollSpeed		= 2;
		protected Fish		   myFish			= null;
		protected byte[][]	   myPingDataA      = null;
		protected byte[][]	   myPingDataB      = null;
		protected byte[]	   myRenderData		= null;
		protected int		   mySampleSize		= 0;
		protected int		   myScrollIndex    = 0;
		protected bool		   mySuspend		= false;
		protected ArrayList		myFishList		= null;
		protected ArrayList		_fishList		= null;
		protected bool			_isFishIcons	= false;




		/// <summary>
		/// Gets the FishList.
		/// </summary>
		public ArrayList FishList
		{
			get
			{
				return _fishList;
			}
		}

		/// <summary>
		/// Gets or sets the IsFishIcons.
		/// </summary>
		public bool IsFishIcons
		{
			get
			{
				return _isFishIcons;
			}
			set
			{
				_isFishIcons = value;
				ClearFishIcons();
			}
		}

		/// <summary>
		/// Gets the RenderData.
		/// </summary>
		public byte[] RenderData
		{
			get
			{
				return myRenderData;
			}
		}

		/// <summary>
		/// Gets or sets the ScrollSpeed.
		/// </summary>
		public int ScrollSpeed
		{
			get
			{
				return _scrollSpeed;
			}
			set
			{
				// Only 0 to Pause is accepted; other values and repeats are ignored. A change marks
				// the arrays for rebuild on the next ping, and waits for a ping being averaged.
				lock ( this )
				{
					if (value >=0 && value <= (int)SounderCommon.ScrollSpeedOptions.Pause && _scrollSpeed != value)
					{
						_scrollSpeed = value;

						// re-init the arrays which hold the ping data, but don't change the scroll speed
						myDoInit = true;
					}
				}
			}
		}


		/// <summary>
		/// The height is the ping length the buffers are sized for; longer ping data would overflow
		/// the block copy.
		/// </summary>
		public PingDataAccumulator(int prScrollSpeed, int prHeight)
		{
			InitPingData( prScrollSpeed, prHeight );

			_fishList = new ArrayList();
			myFishList = new ArrayList();
		}

		public void InitPingData(int prScrollSpeed, int prHeight)
		{
			// Locked like the averaging, so a ping is never averaged over half-replaced arrays.
			lock ( this )
			{
				myPingDataLength  = prHeight;
				myScrollIndex     = 0;
				_scrollSpeed	 = prScrollSpeed;

				// One slot per ping averaged into a render column, so speed 2 combines 3 pings per
				// output line.
				int lArrayLength  = prScrollSpeed + 1;
				myPingDataA = new byte[lArrayLength][];
				myPingDataB = new byte[lArrayLength][];

				for ( int ii = 0; ii < lArrayLength; ii++ )
				{
					myPingDataA[ii] = new byte[prHeight];
					myPingDataB[ii] = new byte[prHeight];
				}

				myRenderData = new byte[prHeight];
			}
		}

		/// <summary>
		/// Averages the accumulated pings into the render data.
		/// </summary>
		public bool StandardPingData(byte[] prPingData, Fish[] prFish)
		{
			bool lRenderData  = false;
			int  lPingSum     =  0;


			if ( mySuspend )
				return false;

			// Rebuild and copy run under the lock so a scroll speed change cannot resize the
			// arrays mid-average.
			lock ( this )
			{
				// Must run before the copy, since the rebuild resets the scroll index and replaces
				// the arrays.
				CheckDoInit();					// do any initialisation required...
				AccumulateFish(prFish);


				Buffer.BlockCopy(prPingData, 0, myPingDataA[myScrollIndex], 0, prPingData.Length);
				myScrollIndex++;


				// Only every (_scrollSpeed + 1)th ping produces render data; the rest just fill
				// slots.
				if ( myScrollIndex > _scrollSpeed )
				{
					myScrollIndex = 0;

					int[] tempVal = new int[_scrollSpeed + 1];

					for ( int ii = 0; ii < prPingData.Length; ii++ )
					{
						for ( int jj = 0; jj <= _scrollSpeed; jj++ )
							tempVal[jj] = myPingDataA[jj][ii];

						for ( int kk = 0; kk < tempVal.Length; kk++ )
							lPingSum = lPingSum + tempVal[kk];

						// Integer mean of the samples at this depth, e.g. 10, 20 and 31 give 61 /
						// 3 = 20.
						lPingSum = lPingSum / tempVal.Length;

						myRenderData[ii] = (byte)lPingSum;

						// Reset so the next depth row starts its own sum.
						lPingSum = 0;
					}

					SetFishIcons();
					lRenderData = true;
				}
			}


			return lRenderData;
		}

		/// <summary>
		/// Merges the accumulated pings of both frequencies into the render data.
		/// </summary>
		public bool MixedPingData(byte[] prPingData, Fish[] prFish)
		{
			bool lRenderData  = false;
			byte lMaxValue    = 0;

			if ( mySuspend )
				return false;

			lock ( this )
			{
				CheckDoInit();						// do any initialisation required...
				AccumulateFish(prFish);


				// Pings alternate between the A and B buffers; only a B ping advances the slot, so
				// one slot holds a pair.
				if  ( myMixToggle )
				{
					myMixToggle = false;			// even numbered ping, need to update the A buffer
					Buffer.BlockCopy( prPingData, 0, myPingDataA[myScrollIndex], 0, prPingData.Length );
				}
				else
				{
					myMixToggle = true;				// odd numbered ping, need to update the B buffer
					Buffer.BlockCopy( prPingData, 0, myPingDataB[myScrollIndex], 0, prPingData.Length );
					myScrollIndex++;				// odd ping means we have finished the double ping set
				}

				if ( myScrollIndex > _scrollSpeed )	// we now have enough data to render
				{
					myScrollIndex = 0;

					for ( int ii = 0; ii < prPingData.Length; ii++ )
					{
						lMaxValue = 0;

						// Each output sample is the maximum over all pings in both buffers, not an
						// average.
						for ( int jj = 0; jj <= _scrollSpeed; jj++ )
						{
							byte Value  = myPingDataA[jj][ii];
							lMaxValue   = (Value > lMaxValue) ? Value : lMaxValue;
						}

						for ( int lRen = 0; lRen <= _scrollSpeed; lRen++ )
						{
							byte Value       = myPingDataB[lRen][ii];
							lMaxValue        = (Value > lMaxValue) ? Value : lMaxValue;
						}

						myRenderData[ii] = lMaxValue;
					}

					SetFishIcons();
					lRenderData = true;
				}
			}

			return lRenderData;
		}

		public void ResumeAccumulator()
		{
			mySuspend         = false;
			// Restart filling at slot 0 so partial sets from before the suspension are not mixed
			// with new pings.
			myScrollIndex     = 0;
		}

		public void SuspendAccumulator()
		{
			mySuspend = true;
		}

		protected void CheckDoInit()
		{
			// Cleared first so the rebuild runs once per scroll speed change.
			if ( myDoInit )
			{
				myDoInit = false;
				InitPingData( _scrollSpeed, myPingDataLength );
			}
		}

		private void AccumulateFish(Fish[] prFish)
		{
			if ( _isFishIcons && prFish != null )
			{
				for ( int ii = 0; ii < prFish.Length; ii++ )
				{
					myFish          = new Fish();
					myFish.Depth    = prFish[ii].Depth;
					myFish.Size     = prFish[ii].Size;
					
					myFishList.Add( myFish );
				}
			}
		}

		/// <summary>
		/// Moves pending fish into the public list once per rendered line and empties the pending
		/// list.
		/// </summary>
		private void SetFishIcons()
		{
			if ( _isFishIcons )
			{
				for ( int ii = 0; ii < myFishList.Count; ii++ )
				{
					myFish = (Fish)myFishList[ii];
					_fishList.Add( myFish );
				}

				myFishList.Clear();
			}
		}
		
		private void ClearFishIcons()
		{
			myFishList.Clear();
			_fishList.Clear();
		}

    }

}
