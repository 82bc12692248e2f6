/*
 * Integrates one source channel over time into a running total that starts from a user-set value.
 * Initialise loads that start value from parameter 0 into m_fFlow. Each DoCalculation call then
 * adds the reading times the interval in seconds taken from DS.tsInterval, and returns the new
 * total. The total lives in the instance, so readings must be calculated in order after
 * Initialise, and calling Initialise again restarts it.
 */
using System;
using JalreNex;

namespace EasySense_Software
{
	public class Function_Displacement : FunctionBase
	{
		static string[] m_astrDescription;
		static FunctionDetails m_fd;

		/// <summary>
		/// Running total carried from one reading to the next; only Initialise resets it.
		/// </summary>
		float m_fFlow;

		//---------------------------------------------------------------------------
		static Function_Displacement()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_MODISP_GROUP"), MT.LU("FUNC_MODISP_TITLE"), true, true, false, null, FuncList.Displacement);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_MODISP_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_MODISP_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_MODISP_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_MODISP_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_MODISP_DESC5");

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
			return new string[] {MT.LU("FUNC_MODISP_CHAN1")};	// Chan1 question
		}

		//---------------------------------------------------------------------------
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName		= MT.LU("FUNC_MODISP_GNAME");
			strUnit		= MT.LU("FUNC_MODISP_GUNIT");
			fMin		= m_afMins[0];
			fMax		= m_afMaxs[0];
			nNdp		= m_anDps[0];
			bAuto		= true;
		}

		//---------------------------------------------------------------------------
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// One parameter, the starting total, which defaults to 0.
			astrParams = new string[1];
			astrParams[0] = MT.LU("FUNC_MODISP_PARAM1");

			afParams = new float[1];
			afParams[0] = 0;
		}

		//---------------------------------------------------------------------------
		public override void Initialise()
		{
			base.Initialise();
			// Runs after base.Initialise so that the total starts from the current value of
			// parameter 0.
			m_fFlow = m_afParams[0];
		}

		//---------------------------------------------------------------------------
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			// A NaN reading adds nothing, and the previous total is returned unchanged. With an
			// interval of 0.5 s, a start of 0 and readings 2 then 4, the results are 1 then 3.
			if(!float.IsNaN(afSourceData[0]))
				m_fFlow = (float)(m_fFlow + afSourceData[0] * DS.tsInterval.TotalSeconds);
			

			return m_fFlow;
		}


	} // End of Class
} // End of Namespace
