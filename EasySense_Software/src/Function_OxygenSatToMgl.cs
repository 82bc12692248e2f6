/*
 * Scales a percentage reading from a single source channel by a 100% value taken from a 32 × 12
 * table. The table row is chosen by rounded salinity and the column by pressure. Initialise reads
 * both user parameters once, clamps each to the table's range and caches the chosen entry in
 * m_f100pcVal. DoCalculation then multiplies each reading by that value and divides by 100.
 * Initialise must therefore run before the first DoCalculation, and again after any parameter
 * change, or the cached value is stale or still 0.
 */
using System;
using System.Windows.Forms;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
    public class Function_OxygenSatToMgl : FunctionBase
    {
        private static string[] m_astrDescription;
        private static FunctionDetails m_fd;
		/// <summary>
		/// A jagged table with 32 rows for salinity 0 to 31 and 12 columns for pressure. The
		/// readonly modifier fixes the reference, not the entries.
		/// </summary>
		private static readonly float[][] m_afLookUp;
		/// <summary>
		/// The per-instance value returned for a 100% reading. Initialise sets it from the current
		/// parameters.
		/// </summary>
		private float m_f100pcVal;

		// Look up table for salinity (row 0-31 PSU), pressure (col 87.35 to 103.25kPa in 11 steps
		// Algorithm for finding value
		// 1. Find column for pressure
		// 2. Find row for salinity
		// 3. Return value
        static Function_OxygenSatToMgl()
        {
            m_fd = new FunctionDetails(
                true,
                MT.LU(""),
                MT.LU(""),
                true,
                true,
                false,
				null,
				FuncList.OxSatToMgl);

			// Within each row, the values fall from column 0 to column 11. Initialise maps higher
			// pressure to lower column numbers to match.
			m_afLookUp = new float[32][];
			m_afLookUp[0] = new float[12] { 14.76f, 14.57f, 14.38f, 14.19f, 13.99f, 13.80f, 13.61f, 13.42f, 13.23f, 13.04f, 12.84f, 12.65f };
			m_afLookUp[1] = new float[12] { 14.38f, 14.19f, 14.00f, 13.82f, 13.63f, 13.44f, 13.26f, 13.07f, 12.88f, 12.70f, 12.51f, 12.32f };
			m_afLookUp[2] = new float[12] { 14.01f, 13.82f, 13.64f, 13.46f, 13.28f, 13.10f, 12.92f, 12.73f, 12.55f, 12.37f, 12.19f, 12.01f };
			m_afLookUp[3] = new float[12] { 13.65f, 13.47f, 13.29f, 13.12f, 12.94f, 12.76f, 12.59f, 12.41f, 12.23f, 12.05f, 11.88f, 11.70f };
			m_afLookUp[4] = new float[12] { 13.31f, 13.13f, 12.96f, 12.79f, 12.61f, 12.44f, 12.27f, 12.10f, 11.92f, 11.75f, 11.58f, 11.40f };
			m_afLookUp[5] = new float[12] { 12.97f, 12.81f, 12.64f, 12.47f, 12.30f, 12.13f, 11.96f, 11.80f, 11.63f, 11.46f, 11.29f, 11.12f };
			m_afLookUp[6] = new float[12] { 12.66f, 12.49f, 12.33f, 12.16f, 12.00f, 11.83f, 11.67f, 11.51f, 11.34f, 11.18f, 11.01f, 10.85f };
			m_afLookUp[7] = new float[12] { 12.35f, 12.19f, 12.03f, 11.87f, 11.71f, 11.55f, 11.39f, 11.23f, 11.07f, 10.91f, 10.75f, 10.59f };
			m_afLookUp[8] = new float[12] { 12.05f, 11.90f, 11.74f, 11.58f, 11.43f, 11.27f, 11.11f, 10.96f, 10.80f, 10.65f, 10.49f, 10.33f };
			m_afLookUp[9] = new float[12] { 11.77f, 11.62f, 11.46f, 11.31f, 11.16f, 11.01f, 10.85f, 10.70f, 10.55f, 10.39f, 10.24f, 10.09f };
			m_afLookUp[10] = new float[12] { 11.50f, 11.35f, 11.20f, 11.05f, 10.90f, 10.75f, 10.60f, 10.45f, 10.30f, 10.15f, 10.00f, 9.86f };
			m_afLookUp[11] = new float[12] { 11.24f, 11.09f, 10.94f, 10.80f, 10.65f, 10.51f, 10.36f, 10.21f, 10.07f, 9.92f, 9.78f, 9.63f };
			m_afLookUp[12] = new float[12] { 10.98f, 10.84f, 10.70f, 10.56f, 10.41f, 10.27f, 10.13f, 9.99f, 9.84f, 9.70f, 9.56f, 9.41f };
			m_afLookUp[13] = new float[12] { 10.74f, 10.60f, 10.46f, 10.32f, 10.18f, 10.04f, 9.90f, 9.77f, 9.63f, 9.49f, 9.35f, 9.21f };
			m_afLookUp[14] = new float[12] { 10.51f, 10.37f, 10.24f, 10.10f, 9.96f, 9.83f, 9.69f, 9.55f, 9.42f, 9.28f, 9.14f, 9.01f };
			m_afLookUp[15] = new float[12] { 10.29f, 10.15f, 10.02f, 9.88f, 9.75f, 9.62f, 9.48f, 9.35f, 9.22f, 9.08f, 8.95f, 8.82f };
			m_afLookUp[16] = new float[12] { 10.07f, 9.94f, 9.81f, 9.68f, 9.55f, 9.42f, 9.29f, 9.15f, 9.02f, 8.89f, 8.76f, 8.63f };
			m_afLookUp[17] = new float[12] { 9.86f, 9.74f, 9.61f, 9.48f, 9.35f, 9.22f, 9.10f, 8.97f, 8.84f, 8.71f, 8.58f, 8.45f };
			m_afLookUp[18] = new float[12] { 9.67f, 9.54f, 9.41f, 9.29f, 9.16f, 9.04f, 8.91f, 8.79f, 8.66f, 8.54f, 8.41f, 8.28f };
			m_afLookUp[19] = new float[12] { 9.47f, 9.35f, 9.23f, 9.11f, 8.98f, 8.86f, 8.74f, 8.61f, 8.49f, 8.37f, 8.24f, 8.12f };
			m_afLookUp[20] = new float[12] { 9.29f, 9.17f, 9.05f, 8.93f, 8.81f, 8.69f, 8.57f, 8.45f, 8.33f, 8.20f, 8.08f, 7.96f };
			m_afLookUp[21] = new float[12] { 9.11f, 9.00f, 8.88f, 8.76f, 8.64f, 8.52f, 8.40f, 8.28f, 8.17f, 8.05f, 7.93f, 7.81f };
			m_afLookUp[22] = new float[12] { 8.94f, 8.83f, 8.71f, 8.59f, 8.48f, 8.36f, 8.25f, 8.13f, 8.01f, 7.90f, 7.78f, 7.67f };
			m_afLookUp[23] = new float[12] { 8.78f, 8.66f, 8.55f, 8.44f, 8.32f, 8.21f, 8.09f, 7.98f, 7.87f, 7.75f, 7.64f, 7.52f };
			m_afLookUp[24] = new float[12] { 8.62f, 8.51f, 8.40f, 8.28f, 8.17f, 8.06f, 7.95f, 7.84f, 7.72f, 7.61f, 7.50f, 7.39f };
			m_afLookUp[25] = new float[12] { 8.47f, 8.36f, 8.25f, 8.14f, 8.03f, 7.92f, 7.81f, 7.70f, 7.59f, 7.48f, 7.37f, 7.26f };
			m_afLookUp[26] = new float[12] { 8.32f, 8.21f, 8.10f, 7.99f, 7.89f, 7.78f, 7.67f, 7.56f, 7.45f, 7.35f, 7.24f, 7.13f };
			m_afLookUp[27] = new float[12] { 8.17f, 8.07f, 7.96f, 7.86f, 7.75f, 7.64f, 7.54f, 7.43f, 7.33f, 7.22f, 7.11f, 7.01f };
			m_afLookUp[28] = new float[12] { 8.04f, 7.93f, 7.83f, 7.72f, 7.62f, 7.51f, 7.41f, 7.30f, 7.20f, 7.10f, 6.99f, 6.89f };
			m_afLookUp[29] = new float[12] { 7.90f, 7.80f, 7.69f, 7.59f, 7.49f, 7.39f, 7.28f, 7.18f, 7.08f, 6.98f, 6.87f, 6.77f };
			m_afLookUp[30] = new float[12] { 7.77f, 7.67f, 7.57f, 7.47f, 7.36f, 7.26f, 7.16f, 7.06f, 6.96f, 6.86f, 6.76f, 6.66f };
			m_afLookUp[31] = new float[12] { 7.64f, 7.54f, 7.44f, 7.34f, 7.24f, 7.14f, 7.04f, 6.94f, 6.85f, 6.75f, 6.65f, 6.55f };

            m_astrDescription = new string[5];
            m_astrDescription[0] = MT.LU("");
            m_astrDescription[1] = MT.LU("");
            m_astrDescription[2] = MT.LU("");
            m_astrDescription[3] = MT.LU("");
            m_astrDescription[4] = MT.LU("");
            m_fd.m_astrDescription = m_astrDescription;
		}

		#region Service functions
		public static FunctionDetails GetFunctionDetails()
		{
			return m_fd;
		}

		public override string[] GetChannelQuestions()
		{
			return new string[] { MT.LU("") };
		}

		public override void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
		{
			strName = MT.LU("");
			strUnit = MT.LU("");
			// The defaults come from element 0 of the inherited range and decimal-place arrays.
			fMin = m_afMins[0];
			fMax = m_afMaxs[0];
			nNdp = m_anDps[0];
			bAuto = true;
		}

		public override void GetParameterGuess(out string[] astrParams, out float[] afParams)
		{
			astrParams = new string[2];
			astrParams[0] = MT.LU("");
			astrParams[1] = MT.LU("");
			afParams = new float[2];
			// Initialise tests parameter 0 against the 87.35 to 103.25 bounds and parameter 1
			// against rows 0 to 31.
			afParams[0] = 101.3f;
			afParams[1] = 20.0f;
			#endregion
		}

		public override void Initialise()
		{
			base.Initialise();

			// Determine column
			int nPressureCol;
			// Pressures below the lowest bound use column 11 and those above the highest bound use
			// column 0, so out-of-range values clamp to the table edge.
			if (m_afParams[0] < 87.35f)
			{
				nPressureCol = 11;
			}
			else if (m_afParams[0] > 103.25f)
			{
				nPressureCol = 0;
			}
			else
			{
				// This is the fraction of the 15.90 span (103.25 − 87.35). For example, 101.3
				// gives 13.95 / 15.90 ≈ 0.877.
				float fPressDiff = (m_afParams[0] - 87.35f) / 15.90f; // 0:1
				// For 101.3, 11 × 0.877 ≈ 9.65, which rounds to 10, giving column 1. Math.Round
				// takes a double here and rounds exact halves to the even integer.
				nPressureCol = 11 - (int) Math.Round(11 * fPressDiff);
			}

			// Determine row
			int nSalinityPar;
			// Negative salinity clamps to row 0 and values above 31 clamp to row 31. Anything else
			// rounds to the nearest row, so the default 20 selects row 20.
			if (m_afParams[1] < 0.0f)
			{
				nSalinityPar = 0;
			}
			else if (m_afParams[1] > 31.0f)
			{
				nSalinityPar = 31;
			}
			else
			{
				nSalinityPar = (int)Math.Round(m_afParams[1]);
			}

			// With the default parameters, this picks m_afLookUp[20][1], which is 9.17.
			m_f100pcVal = m_afLookUp[nSalinityPar][nPressureCol];
		}

		protected override float DoCalculation(int nReading, float[] afSourceData, TimeSpan ts)
		{
			// NaN propagates through the arithmetic, so no separate test is needed. For example,
			// 50% with 9.17 gives 50 × 9.17 / 100 ≈ 4.59, and a reading of 100 returns the table
			// value itself.
			float fResult = (afSourceData[0] * m_f100pcVal / 100.0f);
			return fResult;
		}
	}
}
