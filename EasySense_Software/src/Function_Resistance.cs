/*
 * Computes k·X/Y from two source channels for each reading, with k as parameter 0. Its details
 * carry a group title. Its name and unit guess use their own strings, with range and m_anDps from
 * entry 0, and DoCalculation returns NaN when either input is NaN or Y is zero.
 */
using System;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	public class Function_Resistance : FunctionBase
	{
		private static string[] m_astrDescription = new string[5] {
			MT.LU( "FUNC_ELRES_DESC1" ),
			MT.LU( "FUNC_ELRES_DESC2" ),
			MT.LU( "FUNC_ELRES_DESC3" ),
			MT.LU( "FUNC_ELRES_DESC4" ),
			MT.LU( "FUNC_ELRES_DESC5" )
		};

		private static FunctionBase.FunctionDetails m_fd = new FunctionBase.FunctionDetails(
			true,
			MT.LU( "FUNC_ELRES_GROUP" ),
			MT.LU( "FUNC_ELRES_TITLE" ),
			true, true, false,
			null,
			FuncList.Resistance);

		public static FunctionDetails GetFunctionDetails()
		{
			// The descriptions are attached to the shared static details before they are returned.
			m_fd.m_astrDescription = m_astrDescription;
			return m_fd;
		}
		public override string[] GetChannelQuestions()
		{
			return new string[2]
			{
				MT.LU("FUNC_ELRES_CHAN1"),
				MT.LU("FUNC_ELRES_CHAN2")
			};
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit,
			out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_ELRES_GNAME"); 
			strUnit = MT.LU("FUNC_ELRES_GUNIT");
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}


		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1] { MT.LU( "FUNC_ELRES_PARAM1" ) };
			// The default k of 1 gives plain X/Y.
			afParams = new float[1] { 1 };
		}

		protected override float DoCalculation(
			int nReading, float[] afSourceData, TimeSpan ts)
		{
			// NaN stays the result when any of the three tests below fails, so a zero Y gives NaN
			// rather than an infinity.
			float fNewParam = float.NaN;

			const int ChanX = 0,
				ChanY = 1;

			// Resistance is not a timehistory function, so the param ts is not used.
			if (!float.IsNaN(afSourceData[ChanX]) &&
				!float.IsNaN(afSourceData[ChanY]) && afSourceData[ChanY] != 0 )
			{
				// Example: X = 6, Y = 2 and k = 1 give 6/2 = 3.
				fNewParam = m_afParams[0] * afSourceData[ChanX] / afSourceData[ChanY];
			}
			return fNewParam;
		}
	}
}
