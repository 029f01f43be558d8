using System.Collections;

namespace Torrimex.Navsuite.Applications.Sounder
{
	/// <summary>
	/// The HistoryVisible class holds a history log of sounder pings.
	/// </summary>
	public class HistoryVisible:HistorySounder
	{
		/// <summary>
		/// The buffer width fixes how many pings are kept before the oldest is dropped.
		/// </summary>
		public HistoryVisible(int prBufferWidth)
		{
            _bufferWidth = prBufferWidth;
			_historyBuffer = new ArrayList( _bufferWidth );
		}

        /// <summary>
        /// Inserts a new Ping into the history log buffer. 
        /// </summary>
        public void InsertPing(SounderPing prSounderPing)
        {
            // Newest ping sits at index 0, so once full the last entry is the oldest and is
            // removed before inserting.
            if (_historyBuffer.Count >= _bufferWidth)
            {
                _historyBuffer.RemoveAt(_bufferWidth - 1);
            }
            _historyBuffer.Insert(0, prSounderPing);
        }

        /// <summary>
        /// Index 0 is the newest ping; an index at or past the count throws.
        /// </summary>
        public SounderPing FetchPing(int prIndex)
        {
            return (SounderPing) this._historyBuffer[prIndex];
        }

        public int GetHistoryCount()
        {
            return _historyBuffer.Count;
        }
	}
}
