using System.Collections;
using Torrimex.Navsuite.Applications.Common;

namespace Torrimex.Navsuite.Applications.Sounder
{
    /// <summary>
    /// The HistorySounder class is the base class for all history logs.
    /// </summary>
    public class HistorySounder
    {
        /// <summary>
        /// Capacity of the history; derived classes set it and keep _historyBuffer from growing
        /// past it.
        /// </summary>
        protected int					_bufferWidth;
		protected ArrayList				_historyBuffer;

        #region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public HistorySounder()
		{
		}
        #endregion 

	
	}
}
