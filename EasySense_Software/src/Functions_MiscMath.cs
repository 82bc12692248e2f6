using System;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	#region Function_FQuadraticTime
	/// <summary>
	/// Generates p0·t² + p1·t + p2 from the time of each reading. It takes no source channel, so
	/// GetChannelQuestions returns null.
	/// </summary>
	public class Function_FQuadraticTime : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FQuadraticTime()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FQUADTIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FQuadraticTime);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FQUADTIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FQUADTIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FQUADTIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FQUADTIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FQUADTIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FQUADTIME_GNAME");
			strUnit = MT.LU("FUNC_FQUADTIME_GUNIT");
			fMin = 0;
			fMax = 10;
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FQUADTIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FQUADTIME_PARAM2");
			astrParams[2] = MT.LU("FUNC_FQUADTIME_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			// Time is known only in Continuous and Triggered modes. In any other mode every
			// reading stays NaN.
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				// In Continuous mode, time is the interval multiplied by the reading index. For
				// example, a 0.1 s interval at reading 25 gives 2.5 s, so reading 0 is always at t
				// = 0. In Triggered mode, time comes from the stored timestamp at the same index,
				// so that array must hold at least nReading + 1 entries.
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// The sum is worked out in double and cast to float only at the end. With the
				// defaults of 1 and t = 2: 4 + 2 + 1 = 7. Results beyond the float range become
				// infinity on the cast.
				f = (float)((double)m_afParams[0] * dSeconds * dSeconds + 
					(double)m_afParams[1] * dSeconds + (double)m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FSineTime
	/// <summary>
	/// Generates p0·sin(p1·t) + p2 from each reading's time.
	/// </summary>
	public class Function_FSineTime : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FSineTime()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FSINTIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FSineTime);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FSINTIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FSINTIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FSINTIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FSINTIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FSINTIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FSINTIME_GNAME");
			strUnit = MT.LU("FUNC_FSINTIME_GUNIT");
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FSINTIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FSINTIME_PARAM2");
			astrParams[2] = MT.LU("FUNC_FSINTIME_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// p1 multiplies time in seconds, so it is an angular rate in radians per second.
				// With the defaults, the output swings between 0 and 2 with a period of 2π, about
				// 6.28 s.
				f = (float)((double)m_afParams[0] * Math.Sin(dSeconds * m_afParams[1]) + m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FCosineTime
	/// <summary>
	/// Generates p0·cos(p1·t) + p2 from each reading's time. At t = 0 it starts at p0 + p2, which
	/// is 2 with the defaults.
	/// </summary>
	public class Function_FCosineTime : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FCosineTime()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FCOSTIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FCosineTime);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FCOSTIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FCOSTIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FCOSTIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FCOSTIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FCOSTIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FCOSTIME_GNAME");
			strUnit = MT.LU("FUNC_FCOSTIME_GUNIT");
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FCOS_PARAM1");
			astrParams[1] = MT.LU("FUNC_FCOS_PARAM2");
			astrParams[2] = MT.LU("FUNC_FCOS_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// This has the same time scaling as the sine function. Only the phase differs,
				// with cosine leading by a quarter period.
				f = (float)((double)m_afParams[0] * Math.Cos(dSeconds * m_afParams[1]) + m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FLog10Time
	/// <summary>
	/// Generates p0·log10(p1·t) + p2 from each reading's time.
	/// </summary>
	public class Function_FLog10Time : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FLog10Time()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FLOG10TIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FLog10Time);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FLOG10TIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FLOG10TIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FLOG10TIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FLOG10TIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FLOG10TIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FLOG10TIME_GNAME");
			strUnit = MT.LU("FUNC_FLOG10TIME_GUNIT");
			fMin = 0;
			fMax = 10;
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FLOG10TIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FLOG10TIME_PARAM2");
			astrParams[2] = MT.LU("FUNC_FLOG10TIME_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// When t is 0, the calculation is skipped and the reading keeps NaN instead of
				// becoming -infinity. In Continuous mode this always applies to reading 0. If p1·t
				// is negative, Math.Log10 returns NaN. If p1 is 0, it returns -infinity.
				if (dSeconds != 0.0)
					f = (float)((double)m_afParams[0] * Math.Log10(dSeconds * m_afParams[1]) + m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FLogeTime
	/// <summary>
	/// Generates p0·ln(p1·t) + p2 from each reading's time.
	/// </summary>
	public class Function_FLogeTime : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FLogeTime()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FLOGETIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FLogeTime);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FLOGETIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FLOGETIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FLOGETIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FLOGETIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FLOGETIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FLOGETIME_GNAME");
			strUnit = MT.LU("FUNC_FLOGETIME_GUNIT");
			fMin = 0;
			fMax = 10;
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FLOGETIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FLOGETIME_PARAM2");
			astrParams[2] = MT.LU("FUNC_FLOGETIME_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// As in the base-10 version, t = 0 leaves NaN. A negative p1·t gives NaN from
				// Math.Log. With the defaults, t = e (about 2.718 s) gives 2.
				if (dSeconds != 0.0)
					f = (float)((double)m_afParams[0] * Math.Log(dSeconds * m_afParams[1]) + m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FExpTime
	/// <summary>
	/// Generates p0·e^(p1·t) + p2 from each reading's time.
	/// </summary>
	public class Function_FExpTime : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FExpTime()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FEXPTIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FExpTime);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FEXPTIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FEXPTIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FEXPTIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FEXPTIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FEXPTIME_DESC5");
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
			return null;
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
			strName = MT.LU("FUNC_FEXPTIME_GNAME");
			strUnit = MT.LU("FUNC_FEXPTIME_GUNIT");
			fMin = 0;
			fMax = 100;
			nNdp = 1;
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
			astrParams = new string[3];
			afParams = new float[3];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FEXPTIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FEXPTIME_PARAM2");
			astrParams[2] = MT.LU("FUNC_FEXPTIME_PARAM3");
			afParams[0] = 1;
			afParams[1] = 1;
			afParams[2] = 1;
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// This grows quickly. With the defaults, t = 10 gives about 22027, far above the
				// suggested maximum of 100, so autoscaling matters. Once p1·t passes about 88.7,
				// the float cast gives infinity. A negative p1 makes the curve decay towards p2.
				f = (float)((double)m_afParams[0] * Math.Exp(dSeconds * m_afParams[1]) + m_afParams[2]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion

	#region Function_FTimeTimesY
	/// <summary>
	/// Generates p0·t·y + p1, where y is the single source channel and t is each reading's time.
	/// </summary>
	public class Function_FTimeTimesY : FunctionBase
	{
		#region Static Variables and Constructor

		private static string[] m_astrDescription;
		private static FunctionDetails m_fd;

		static Function_FTimeTimesY()
		{
			m_fd = new FunctionBase.FunctionDetails(false, null,
				MT.LU("FUNC_FXMULTIME_TITLE"), true, true, false, null, FunctionBase.FuncList.FTimeTimesX);

			m_astrDescription = new string[5];
			m_astrDescription[0] = MT.LU("FUNC_FXMULTIME_DESC1");
			m_astrDescription[1] = MT.LU("FUNC_FXMULTIME_DESC2");
			m_astrDescription[2] = MT.LU("FUNC_FXMULTIME_DESC3");
			m_astrDescription[3] = MT.LU("FUNC_FXMULTIME_DESC4");
			m_astrDescription[4] = MT.LU("FUNC_FXMULTIME_DESC5");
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
				MT.LU("FUNC_FXMULTIME_CHAN1"),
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
			strName = MT.LU("FUNC_FXMULTIME_GNAME");
			strUnit = MT.LU("FUNC_FXMULTIME_GUNIT");
			// The limits and decimal places come from index 0 of the base-class arrays, while the
			// name and unit are fixed strings here.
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
			astrParams = new string[2];
			afParams = new float[2];

			// default names and values
			astrParams[0] = MT.LU("FUNC_FXMULTIME_PARAM1");
			astrParams[1] = MT.LU("FUNC_FXMULTIME_PARAM2");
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
			if ((DS.nDataMode == DS.DataModeType.Continuous) ||
				(DS.nDataMode == DS.DataModeType.Timestamp))
			{
				double dSeconds;
				if (DS.nDataMode == DS.DataModeType.Continuous)
					dSeconds = (double)DS.tsInterval.TotalSeconds * (double)nReading;
				else
					dSeconds = (double)DS.atsTimeStamps[nReading].TotalSeconds;

				// The time mode is checked first, then the source reading. A NaN in either case
				// leaves the output as NaN.
				if (!float.IsNaN(afSourceData[0]))
					f = (float)((double)m_afParams[0] * dSeconds * afSourceData[0] + (double)m_afParams[1]);
			}
			return f;
		}
		#endregion

		#endregion
	}
	#endregion
}
