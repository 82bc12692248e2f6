using System;

namespace EasySense_Software
{
	/// <summary>
	/// One best-fit line y = fM * x + fC through readings nFirstReading to nLastReading of channel
	/// nYChannel, against time, reading number or channel nXChannel (nGraphAxis). fRR is r squared.
	/// (fX1, fY1) and (fX2, fY2) are the ends of the line as drawn. bManual marks a line the user
	/// drew rather than one calculated from the data. The lines are kept in DS.alBestFits.
	/// </summary>
	public struct BestFitInfo
	{
		public bool bManual;
		public int nYChannel;
		public int nXChannel;
		public int nFirstReading;
		public int nLastReading;
		public DS.GraphAxisType nGraphAxis;
		public float fM;
		public float fC;
		public float fRR;
		public float fX1;
		public float fX2;
		public float fY1;
		public float fY2;
	}
}
