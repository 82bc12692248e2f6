/*
 * Produces a constant line: every reading's result is parameter 0, whatever the source data. It
 * uses no source channel, so GetChannelQuestions returns null. Its default name, unit and range
 * are fixed values rather than copies of the inherited channel arrays. As in the other function
 * classes, the static constructor builds one shared FunctionDetails that GetFunctionDetails
 * returns.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_FConst : FunctionBase 
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		//---------------------------------------------------------------------------
		static Function_FConst()
		{
			m_fd = new FunctionDetails(false, null, MT.LU("FUNC_FCONST_TITLE"), true, true, false, null, FuncList.FConst);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FCONST_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FCONST_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FCONST_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FCONST_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FCONST_DESC5");

			m_fd.m_astrDescription = m_astrDescription;
		}

		//---------------------------------------------------------------------------
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		//---------------------------------------------------------------------------
		public override string[] GetChannelQuestions()
		{	
			// Returns null rather than an empty array, because no channel is asked for.
			return null;
		}

		//---------------------------------------------------------------------------
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName		= MT.LU("FUNC_FCONST_GNAME");
			strUnit		= MT.LU("FUNC_FCONST_GUNIT");
			// Fixed defaults of 0 to 100 with one decimal place, since there is no source channel
			// to copy them from.
			fMin		= 0;
			fMax		= 100;
			nNdp		= 1;
			bAuto		= true;
		}

		//---------------------------------------------------------------------------
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_FCONST_PARAM1");	// Param1 description

			afParams = new float[1];
			afParams[0] = 1;
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			// Source data, reading index and time are all ignored; a parameter of 1 gives 1 for
			// every reading.
			return m_afParams[0];
		}


	} // End of Class
} // End of Namespace
