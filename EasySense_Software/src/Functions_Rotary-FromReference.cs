using System;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	#region Function_MotionDispFromRef
	/// <summary>
	/// Derives a channel by subtracting a user-set reference value from one source channel, reading
	/// by reading.
	/// </summary>
	public class Function_MotionDispFromRef : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_MotionDispFromRef()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_MDISPREF_GROUP"),
				MT.LU("FUNC_MDISPREF_TITLE"), true, true, false, null, FuncList.DispFromRef);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_MDISPREF_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_MDISPREF_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_MDISPREF_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_MDISPREF_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_MDISPREF_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		#endregion

		#region Static - GetFunctionDetails

		/// <summary>
		/// Gets the details of the function
		/// </summary>
		/// <returns></returns>
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		#endregion

		#region Overrides

		#region Overrides - GetChannelQuestions
		/// <summary>
		/// Query for the number of channels required, and request any texts
		/// </summary>
		/// <returns></returns>
		public override string[] GetChannelQuestions()
		{
			return new string[]
			{
				MT.LU("FUNC_MDISPREF_CHAN1"),	// The motion [i.e. angle] to examine.
			};
		}
		#endregion
		#region GetNameAndUnitGuess
		/// <summary>
		/// Gets the (possible) channel name and units to fill in for this function
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strUnit"></param>
		/// <param name="fMin">A suggested minimum value for the channel.</param>
		/// <param name="fMax">A suggested maximum value for the channel.</param>
		/// <param name="nNdp">A suggested Num of Decimal Places</param>
		/// <param name="bAuto">A flag to show if this function supports autoscaling</param>
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_MDISPREF_GNAME");
			// The unit, limits and decimal places are taken from index 0 of the base-class arrays,
			// not fixed here. The output therefore follows whatever those arrays hold for the
			// first channel.
			strUnit = m_astrUnits[0];
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}
		#endregion
		#region GetParameterGuess
		/// <summary>
		/// Request names and default values for parameters
		/// </summary>
		/// <param name="astrParams"></param>
		/// <param name="afParams"></param>
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// initialise
			astrParams = new string[1];
			afParams = new float[1];

			// default names and values
			astrParams[0] = MT.LU("FUNC_MDISPREF_PARAM1");
			// A default reference of 0 makes the output match the source exactly until the user
			// changes it.
			afParams[0] = 0;
		}
		#endregion

		#region DoCalculation
		/// <summary>
		/// Performs the actual calculation on the supporting data
		/// </summary>
		/// <param name="nReading">The reading index to perform calculation for</param>
		/// <param name="afSourceData">The host channel readings</param>
		/// <returns></returns>
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float f = float.NaN;
			if (!float.IsNaN(afSourceData[0]))
				f = afSourceData[0] - m_afParams[0];
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_PendLinDisp
	/// <summary>
	/// Derives a channel by scaling one source channel by a single user factor.
	/// </summary>
	public class Function_PendLinDisp : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_PendLinDisp()
		{
			m_fd = new FunctionBase.FunctionDetails(true, MT.LU("FUNC_MPLINDISP_GROUP"),
				MT.LU("FUNC_MPLINDISP_TITLE"), true, true, false, null, FunctionBase.FuncList.PendLinDisp);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_MPLINDISP_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_MPLINDISP_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_MPLINDISP_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_MPLINDISP_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_MPLINDISP_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		#endregion

		#region Static - GetFunctionDetails

		/// <summary>
		/// Gets the details of the function
		/// </summary>
		/// <returns></returns>
		public static new FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		#endregion

		#region Overrides

		#region Overrides - GetChannelQuestions
		/// <summary>
		/// Query for the number of channels required, and request any texts
		/// </summary>
		/// <returns></returns>
		public override string[] GetChannelQuestions()
		{
			return new string[]
			{
				MT.LU("FUNC_MPLINDISP_CHAN1"),	// The motion [i.e. angle] to examine.
			};
		}
		#endregion
		#region GetNameAndUnitGuess
		/// <summary>
		/// Gets the (possible) channel name and units to fill in for this function
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strUnit"></param>
		/// <param name="fMin">A suggested minimum value for the channel.</param>
		/// <param name="fMax">A suggested maximum value for the channel.</param>
		/// <param name="nNdp">A suggested Num of Decimal Places</param>
		/// <param name="bAuto">A flag to show if this function supports autoscaling</param>
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_MPLINDISP_GNAME");
			strUnit = MT.LU("FUNC_MPLINDISP_GUNIT");
			fMin = 0;
			fMax = 1;
			nNdp = 2;
			bAuto = true;
		}
		#endregion
		#region GetParameterGuess
		/// <summary>
		/// Request names and default values for parameters
		/// </summary>
		/// <param name="astrParams"></param>
		/// <param name="afParams"></param>
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// initialise
			astrParams = new string[1];
			afParams = new float[1];

			// default names and values
			astrParams[0] = MT.LU("FUNC_MPLINDISP_PARAM1");
			// A default factor of 1 copies the source through unchanged.
			afParams[0] = 1;
		}
		#endregion

		#region DoCalculation
		/// <summary>
		/// Performs the actual calculation on the supporting data
		/// </summary>
		/// <param name="nReading">The reading index to perform calculation for</param>
		/// <param name="afSourceData">The host channel readings</param>
		/// <returns></returns>
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float f = float.NaN;
			if (! float.IsNaN(afSourceData[0]))
				f = m_afParams[0] * afSourceData[0];
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_PendPE
	/// <summary>
	/// Derives a potential-energy channel from one angle channel and two user parameters. The
	/// result grows with the square of the angle, so it is never negative when both parameters are
	/// positive.
	/// </summary>
	public class Function_PendPE : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_PendPE()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_MPPE_GROUP"),
				MT.LU("FUNC_MPPE_TITLE"), true, true, false, null, FuncList.PendPE);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_MPPE_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_MPPE_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_MPPE_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_MPPE_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_MPPE_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		#endregion

		#region Static - GetFunctionDetails

		/// <summary>
		/// Gets the details of the function
		/// </summary>
		/// <returns></returns>
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		#endregion

		#region Overrides

		#region Overrides - GetChannelQuestions
		/// <summary>
		/// Query for the number of channels required, and request any texts
		/// </summary>
		/// <returns></returns>
		public override string[] GetChannelQuestions()
		{
			return new string[]
			{
				MT.LU("FUNC_MPPE_CHAN1"),	// The angle [in radians presumably]
			};
		}
		#endregion
		#region GetNameAndUnitGuess
		/// <summary>
		/// Gets the (possible) channel name and units to fill in for this function
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strUnit"></param>
		/// <param name="fMin">A suggested minimum value for the channel.</param>
		/// <param name="fMax">A suggested maximum value for the channel.</param>
		/// <param name="nNdp">A suggested Num of Decimal Places</param>
		/// <param name="bAuto">A flag to show if this function supports autoscaling</param>
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_MPPE_GNAME");
			strUnit = MT.LU("FUNC_MPPE_GUNIT");
			fMin = 0;
			// The 0.03 maximum and five decimal places suit the small energies that small angles
			// produce. For example, θ = 0.05 with default parameters gives about 0.0123.
			// Autoscaling stays on for larger swings.
			fMax = 0.03f;
			nNdp = 5;
			bAuto = true;
		}
		#endregion
		#region GetParameterGuess
		/// <summary>
		/// Request names and default values for parameters
		/// </summary>
		/// <param name="astrParams"></param>
		/// <param name="afParams"></param>
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// initialise
			astrParams = new string[2];
			afParams = new float[2];

			// default names and values
			astrParams[0] = MT.LU("FUNC_MPPE_PARAM1");
			astrParams[1] = MT.LU("FUNC_MPPE_PARAM2");
			// The defaults of 1 make the output 0.5 * 9.81 * θ² until the user enters real values.
			// Both entries are multiplied together, so a zero in either one makes the whole
			// channel zero.
			afParams[0] = 1;
			afParams[1] = 1;
		}
		#endregion

		#region DoCalculation
		/// <summary>
		/// Performs the actual calculation on the supporting data
		/// </summary>
		/// <param name="nReading">The reading index to perform calculation for</param>
		/// <param name="afSourceData">The host channel readings</param>
		/// <returns></returns>
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float f = float.NaN;
			// A NaN reading stays NaN, which keeps a gap in the source channel as a gap in the
			// result instead of a false zero.
			if (!float.IsNaN(afSourceData[0]))
				f = 0.5f * m_afParams[1] * 9.81f * m_afParams[0] * afSourceData[0] * afSourceData[0];
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_SpringEPE
	/// <summary>
	/// Derives an energy channel from two source channels in the order the channel questions give
	/// them: displacement first, then force.
	/// </summary>
	public class Function_SpringEPE : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_SpringEPE()
		{
			m_fd = new FunctionDetails(true, MT.LU("FUNC_MSEPE_GROUP"),
				MT.LU("FUNC_MSEPE_TITLE"), true, true, false, null, FuncList.SpringEPE);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_MSEPE_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_MSEPE_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_MSEPE_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_MSEPE_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_MSEPE_DESC5");
			m_fd.m_astrDescription = m_astrDescription;
		}

		#endregion

		#region Static - GetFunctionDetails

		/// <summary>
		/// Gets the details of the function
		/// </summary>
		/// <returns></returns>
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		#endregion

		#region Overrides

		#region Overrides - GetChannelQuestions
		/// <summary>
		/// Query for the number of channels required, and request any texts
		/// </summary>
		/// <returns></returns>
		public override string[] GetChannelQuestions()
		{
			return new string[]
			{
				MT.LU("FUNC_MSEPE_CHAN1"),	// The displacement
				MT.LU("FUNC_MSEPE_CHAN2"),	// The force
			};
		}
		#endregion
		#region GetNameAndUnitGuess
		/// <summary>
		/// Gets the (possible) channel name and units to fill in for this function
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strUnit"></param>
		/// <param name="fMin">A suggested minimum value for the channel.</param>
		/// <param name="fMax">A suggested maximum value for the channel.</param>
		/// <param name="nNdp">A suggested Num of Decimal Places</param>
		/// <param name="bAuto">A flag to show if this function supports autoscaling</param>
		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("FUNC_MSEPE_GNAME");
			strUnit = MT.LU("FUNC_MSEPE_GUNIT");
			fMin = 0;
			fMax = 1;
			nNdp = 3;
			bAuto = true;
		}
		#endregion
		#region GetParameterGuess
		/// <summary>
		/// Request names and default values for parameters
		/// </summary>
		/// <param name="astrParams"></param>
		/// <param name="afParams"></param>
		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			// initialise
			astrParams = null;
			afParams = null;
		}
		#endregion

		#region DoCalculation
		/// <summary>
		/// Performs the actual calculation on the supporting data
		/// </summary>
		/// <param name="nReading">The reading index to perform calculation for</param>
		/// <param name="afSourceData">The host channel readings</param>
		/// <returns></returns>
		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			float	f = float.NaN;
			// Both readings must be present. If either is NaN, the output for that reading is NaN.
			if (!float.IsNaN(afSourceData[0]) && !float.IsNaN(afSourceData[1]))
				f = -0.5f * afSourceData[0] * afSourceData[1];
			return f;
		}
		#endregion

		#endregion
	}
	#endregion
}
