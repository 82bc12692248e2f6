/*
 * Describes a function that takes no source channels and no parameters. It only supplies its
 * details and a default name, unit, range of 0 to 1 and one decimal place, and its calculation
 * yields 0 for every reading.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using JalreNex;

namespace EasySense_Software
{
	public class Function_ManualEntry : FunctionBase
	{
		#region Data
		private static string[]				m_astrDescription;
		private static FunctionBase.FunctionDetails m_fd;
		#endregion

		static Function_ManualEntry()
		{
			m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_GNMAN_GROUP"),	MT.LU("FUNC_GNMAN_TITLE"),	true, true, false, null,			FunctionBase.FuncList.ManEntry);
	
			m_astrDescription = new String[5];
			m_astrDescription[0] = MT.LU("FUNC_GNMAN_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_GNMAN_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_GNMAN_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_GNMAN_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_GNMAN_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		public static FunctionBase.FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			// Returns null rather than an empty array; the parameter guess below does the same for
			// both of its outputs.
			return null;
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_GNMAN_GNAME");
			strUnit = MT.LU("FUNC_GNMAN_GUNIT");
			fMin = 0F;
			fMax = 1.0F;
			nNdp = 1;
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = null;
			afParams = null;
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			// The reading, the source data and the time are all ignored.
			return 0;
		}
	}	
}
