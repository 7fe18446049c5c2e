using System;

namespace RALNEZO.Drawing.Imaging
{
	/// <summary>
	/// Defines the progress event args.
	/// </summary>
	public class ProgressEventArgs : System.EventArgs
	{
		//#region Constructors & Destructor

		public ProgressEventArgs()
		{
			m_percentage = 0;
			m_canceled = false;
		}

		public ProgressEventArgs(int percentage)
		{
			// Neither constructor limits the percentage to 0 to 100.
			m_percentage = percentage;
			m_canceled = false;
		}

		//#endregion /* Constructors & Destructor */

		//#region Private Data Members

		private int m_percentage;
		private bool m_canceled;

		//#endregion /* Private Data Members */

		//#region Properties

		public int Percentage
		{
			get { return m_percentage; }
		}

		public void SetPercentage(int percentage)
		{
			m_percentage = percentage;
		}

		/// <summary>
		/// A handler can set this to ask for the operation to stop.
		/// </summary>
		public bool Canceled
		{
			get { return m_canceled; }
			set { m_canceled = value; }
		}

		//#endregion /* Properties */
	}
}
