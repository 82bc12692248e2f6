/*
 * Provides the shared machinery for derived channel functions, which compute a destination channel
 * from up to three source channels. A function is set up with SetFunctionTime,
 * SetSelectedChannels, the virtual guess methods, SetFinalDetails and SetFinalParameters. It can
 * also be restored in one step from a comma-separated record through SetLoadString, which reads
 * the same layout that GetSaveString writes. DoSample fills one live reading at a time, while
 * DoPost resets per-run state with Initialise, recomputes every point of a recorded run and then
 * calls DoStopModifications. Both paths send each point through the overridden DoCalculation, turn
 * its exceptions into NaN and, when auto range is on, widen the stored min/max.
 */
using System;
using System.Text;
using System.Windows.Forms;
using CalroVan;
using System.Globalization;

namespace EasySense_Software
{
    public class FunctionBase
    {
        /// <summary>
        /// Lists every function type; GetSaveString writes the member name as the first field of a
        /// saved record.
        /// </summary>
        public enum FuncList
        {
            DegToRadians, RadiansToDeg, CelciusToFahrenheit, FahrenheitToCelcius, CelciusToKelvin, Resistance, Power, Velocity, Acceleration, Displacement, Acceleration2ndD, DispFromRef, LinearAcceleration, PendLinDisp, PendPE, SpringEPE, Tare, PotentialEnergy, KineticEnergy, GnRunningAverage, GnPlainAverage, AddConst, SubtractConst, MultiplyConst, DivideConst, AverageOf2, AverageOf3, SSAskValue, ManEntry, TitDropsToVol, TitDxPH, TitAskVolume, OxSatToMgl, Spirometer, SpirometerDispCorrection, SensorTimesSensor, SensorDivideSensor, SensorMinusSensor, SensorPlusSensor, FQuadratic, FInverse, FInverseSquare, FInversePower, FSine, FCosine, FLog10, FLoge, FExp, FXPlusY, FXMinusY, FXTimesX, FXDivideY, FDxDt, FConst, FXMinusConst, FQuadraticTime, FSineTime, FCosineTime, FLog10Time, FLogeTime, FExpTime, FTimeTimesX, FTimeDivideY, XToPower, XSquared, FDyDx, RunningAverage, PlainAverage
        }
        public enum FunctionTime { Pre, Post }
        /// <summary>
        /// Descriptor that each derived class builds once in a static constructor and returns from
        /// its static GetFunctionDetails. Because this is a struct it is returned by value, but the
        /// description array inside it is still shared.
        /// </summary>
        public struct FunctionDetails
        {
            /// <summary>
            /// The arguments map in order to the preset-group flag, group name, name, pre and post
            /// flags, snapshot-only flag, description lines and function type.
            /// </summary>
            public FunctionDetails(bool bP0, string strP1, string strP2, bool bP3, bool bP4, bool bP5, string[] astrP6, FuncList nP7)
            {
                m_bPresetGroup = bP0;
                m_strGroupName = strP1;
                m_strName = strP2;
                m_bPre = bP3;
                m_bPost = bP4;
                m_bSnapshotOnly = bP5;
                m_astrDescription = astrP6;
                m_nFuncType = nP7;
            }
            public bool m_bPresetGroup;
            public string m_strGroupName;
            public string m_strName;
            public bool m_bPre, m_bPost;
            public bool m_bSnapshotOnly;
            public string[] m_astrDescription;
            public FuncList m_nFuncType;
        }
        /// <summary>
        /// Index of the destination entry in DS.alChannelInfo, used unchanged by both DoSample and
        /// DoPost.
        /// </summary>
        protected int m_nChannel;
        /// <summary>
        /// Source channel numbers set by SetSelectedChannels or SetLoadString; they must be
        /// non-null before saving or running, and only the first three are read.
        /// </summary>
        protected int[] m_anSourceChannels;
        /// <summary>
        /// Values set by SetFinalParameters; null when the function takes none, which GetSaveString
        /// records as a count of 0.
        /// </summary>
        protected float[] m_afParams;
        string m_strName, m_strUnits;
        /// <summary>
        /// Running display range; while auto range is on, DoSample and DoPost can only widen it,
        /// never narrow it.
        /// </summary>
        float m_fMin, m_fMax;
        int m_nDps;
        bool m_bAutoMinMax;
        FunctionTime m_nFt;
        FuncList m_nFunctionType;
        
        /// <summary>
        /// Per-source names, units, ranges and decimal places from SetSelectedChannels; the derived
        /// guess methods read element 0 of these, so SetSelectedChannels must run first.
        /// </summary>
        protected string[] m_astrChannels;
        protected string[] m_astrUnits;
        protected float[] m_afMins, m_afMaxs;
        protected int[] m_anDps;

        /// <summary>
        /// The defaults give a range of 0 to 1 with auto range on, so the first computed values
        /// widen from there: a first result of 5 gives a range of 0 to 5.
        /// </summary>
        public FunctionBase()
        {
            m_strName = "";
            m_strUnits = "";
            m_fMin = 0f; m_fMax = 1f;
            m_nDps = 1;
            m_bAutoMinMax = true;
        }

        /// <summary>
        /// Stores the function type that GetSaveString writes at the start of the record.
        /// </summary>
        public void SetFunctionTime(FunctionTime nFt,FuncList nFunctionType)
        {
            m_nFt = nFt;
            m_nFunctionType = nFunctionType;
        }

        public int nDestinationChannel
        {
            get { return m_nChannel; }
            set { m_nChannel=value; }
        }
        public bool bAutoMinMax
        {
            get { return m_bAutoMinMax; }
        }

        /// <summary>
        /// Derived classes override this to return one prompt for each source channel they need;
        /// the base version shows a message box and returns null.
        /// </summary>
        public virtual string[] GetChannelQuestions() 
        {
            MessageBox.Show("Should not be called");
            return null;
        }
        /// <summary>
        /// Overrides propose a name, unit, range, decimal places and auto-range flag, usually taken
        /// from source 0; the base version shows a message and returns empty defaults.
        /// </summary>
        public virtual void GetNameAndUnitGuess(out string strName, out string strUnit, out float fMin, out float fMax, out int nNdp, out bool bAuto)
        {
            MessageBox.Show("Should not be called");
            strName = null;
            strUnit = null;
            fMin = 0;
            fMax = 0;
            nNdp = 0;
            bAuto = true;
        }
        
        /// <summary>
        /// Keeps the array references as given, so later changes the caller makes to those arrays
        /// are seen here.
        /// </summary>
        public void SetSelectedChannels(int[] anChannels,string[] astrNames,string[] astrUnits,float[] afMins,float[] afMaxs,int[] anNdp)
        {
            m_anSourceChannels = anChannels;
            m_astrChannels = astrNames;
            m_astrUnits = astrUnits;
            m_afMins = afMins;
            m_afMaxs = afMaxs;
            m_anDps = anNdp;
        }

        /// <summary>
        /// Overrides return parameter prompts with default values, or nulls when the function takes
        /// no parameters.
        /// </summary>
        public virtual void GetParameterGuess(out string[] astrParams,out float[] afParams)
        {
            MessageBox.Show("Should not be called");
            astrParams = null; afParams = null;
        }

        public void GetChannelDetails(out string strName, out string strUnits, out float fMin, out float fMax, out int nDps)
        {
            strName = m_strName;
            strUnits = m_strUnits;
            fMin = m_fMin;
            fMax = m_fMax;
            nDps = m_nDps;
        }

        /// <summary>
        /// The range given here becomes the starting point that auto range widens during DoSample
        /// and DoPost.
        /// </summary>
        public void SetFinalDetails(string strName, string strUnits, float fMin, float fMax, int nDps,bool bAuto)
        {
            m_strName = strName;
            m_strUnits = strUnits;
            m_fMin = fMin;
            m_fMax = fMax;
            m_nDps = nDps;
            m_bAutoMinMax = bAuto;
        }

        /// <summary>
        /// Stored by reference; the DoCalculation overrides index into this array, so it must hold
        /// as many values as the function reads.
        /// </summary>
        public void SetFinalParameters(float[] afParams)
        {
            m_afParams = afParams;
        }

        /// <summary>
        /// Builds the record
        /// type,name,units,min,max,dps,channel,sourceCount,sources,paramCount,params,auto using
        /// invariant culture, so it reloads the same way under any locale. For example, AddConst
        /// named T in C with range 0 to 1, 1 dp, channel 5, source 2, parameter 3.5 and auto on
        /// gives AddConst,T,C,0,1,1,5,1,2,1,3.5,1.
        /// </summary>
        public void GetSaveString(out string str)
        {
            StringBuilder clSb = new StringBuilder();
            clSb.Append(m_nFunctionType.ToString());
            clSb.Append(",");
            clSb.AppendFormat(CultureInfo.InvariantCulture,"{0},{1},{2},{3},{4},{5},", m_strName, m_strUnits, m_fMin, m_fMax, m_nDps,m_nChannel);
            int nVals = m_anSourceChannels.Length;
            clSb.AppendFormat(CultureInfo.InvariantCulture,"{0},", nVals);

            for (int nLoop = 0; nLoop < nVals; nLoop++)
            {
                clSb.AppendFormat(CultureInfo.InvariantCulture, "{0},", m_anSourceChannels[nLoop]);
            }

            // A null parameter array is written as a count of 0 followed by no values.
            if (m_afParams == null) nVals = 0;
            else nVals = m_afParams.Length;
            clSb.AppendFormat(CultureInfo.InvariantCulture, "{0},", nVals);
            for (int nLoop = 0; nLoop < nVals; nLoop++)
            {
                clSb.AppendFormat(CultureInfo.InvariantCulture,"{0},", m_afParams[nLoop]);
            }
            // The auto-range flag is always the last field, written as 1 or 0.
            if (bAutoMinMax) clSb.Append("1");
            else clSb.Append("0");

            str = clSb.ToString();
        }

        /// <summary>
        /// Expects the comma-split fields of a GetSaveString record; field 0, the type name, is not
        /// read here. In the example record, fields 1 to 6 give name through channel, field 7 gives
        /// one source, field 8 is source 2, field 9 gives one parameter, field 10 is 3.5 and field
        /// 11 is the flag. Short or malformed records throw from the indexing or the parsing.
        /// </summary>
        public void SetLoadString(string[] strP)
        {
            m_strName = strP[1];
            m_strUnits = strP[2];
            m_fMin = float.Parse(strP[3],CultureInfo.InvariantCulture);
            m_fMax = float.Parse(strP[4],CultureInfo.InvariantCulture);
            m_nDps = int.Parse(strP[5],CultureInfo.InvariantCulture);
            m_nChannel = int.Parse(strP[6],CultureInfo.InvariantCulture);

            int nPars;
            int nP = 7;
            nPars = int.Parse(strP[nP],CultureInfo.InvariantCulture);
            m_anSourceChannels = new int[nPars];
            nP++;

            for (int nLoop = 0; nLoop < nPars; nLoop++)
            {
                m_anSourceChannels[nLoop] = int.Parse(strP[nP],CultureInfo.InvariantCulture);
                nP++;
            }

            nPars = int.Parse(strP[nP],CultureInfo.InvariantCulture);
            // A count of 0 restores null, matching how GetSaveString writes a null parameter
            // array.
            if(nPars!=0) m_afParams = new float[nPars];
            else m_afParams = null;
            nP++;

            for (int nLoop = 0; nLoop < nPars; nLoop++)
            {
                m_afParams[nLoop] = float.Parse(strP[nP],CultureInfo.InvariantCulture);
                nP++;
            }

            // Any value other than exactly "1" turns auto range off.
            if (strP[nP] == "1") m_bAutoMinMax = true;
            else m_bAutoMinMax = false;
        }

        /// <summary>
        /// Hook that derived classes override to reset their history. DoPost calls it before its
        /// pass, but DoSample does not, so state carries over from one live reading to the next.
        /// </summary>
        public virtual void Initialise()
        {
        }
        /// <summary>
        /// Computes one reading of the destination channel from the same reading index in each
        /// source. Here source numbers are offset by DS.nPreFunctionBase, and the destination fData
        /// must already be long enough to hold nReading.
        /// </summary>
        public void DoSample(int nReading)
        {
            // Slots for sources beyond the third are allocated but stay 0.
            float[] afSourceData = new float[m_anSourceChannels.Length];
            // Placeholders, replaced only for the sources that exist.
            ChannelInfo clciSource1 = new ChannelInfo();
            ChannelInfo clciSource2 = new ChannelInfo();
            ChannelInfo clciSource3 = new ChannelInfo();
            if (m_anSourceChannels.Length >= 1)
            {
                clciSource1 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[0] + DS.nPreFunctionBase];
            }
            if (m_anSourceChannels.Length >= 2)
            {
                clciSource2 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[1] + DS.nPreFunctionBase];
            }
            if (m_anSourceChannels.Length >= 3)
            {
                clciSource3 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[2] + DS.nPreFunctionBase];
            }

            ChannelInfo clciDest = (ChannelInfo)DS.alChannelInfo[m_nChannel];

            if (m_anSourceChannels.Length >= 1)
            {
                afSourceData[0] = clciSource1.fData[nReading];
            }
            if (m_anSourceChannels.Length >= 2)
            {
                afSourceData[1] = clciSource2.fData[nReading];
            }
            if (m_anSourceChannels.Length >= 3)
            {
                afSourceData[2] = clciSource3.fData[nReading];
            }
            // In continuous mode the time is the interval times the reading index, so a 0.5 s
            // interval at reading 4 gives 2 s. Timestamp mode uses the stored stamp, and any other
            // mode passes zero.
            TimeSpan ts;
            if (DS.nDataMode == DS.DataModeType.Continuous)
            {
                ts = new TimeSpan(DS.tsInterval.Ticks * nReading);
            }
            else
            {
                if (DS.nDataMode == DS.DataModeType.Timestamp) ts = new TimeSpan(DS.atsTimeStamps[nReading].Ticks);
                else ts = TimeSpan.Zero;
            }

            // Any exception from the calculation stores NaN for this reading instead of stopping
            // the run.
            try
            {
                clciDest.fData[nReading] = DoCalculation(nReading, afSourceData, ts);
            }
            catch (Exception)
            {
                clciDest.fData[nReading] = float.NaN;
            }

            // NaN results leave the range alone; other values widen it and copy it into both the
            // current and default ranges. Starting from 0 to 1, a result of 2.5 sets max to 2.5,
            // and a later -0.3 sets min to -0.3.
            if (m_bAutoMinMax && !Single.IsNaN(clciDest.fData[nReading]))
            {
                m_fMin = Math.Min(m_fMin, clciDest.fData[nReading]);
                m_fMax = Math.Max(m_fMax, clciDest.fData[nReading]);

                clciDest.fDefaultMin = m_fMin;
                clciDest.fDefaultMax = m_fMax;
                clciDest.fMin = m_fMin;
                clciDest.fMax = m_fMax;
            }

            // Marks readings 0 through nReading as filled.
            clciDest.nDataSize = nReading + 1;
            DS.alChannelInfo[m_nChannel] = clciDest;
        }

        /// <summary>
        /// Recomputes the whole destination channel after recording, then lets the derived class
        /// adjust the finished buffer.
        /// </summary>
        public void DoPost()
        {
            // Resets the derived history first, so a rerun starts the same way as a fresh run.
            Initialise();

            float[] afSourceData = new float[m_anSourceChannels.Length];
            ChannelInfo clciSource1 = new ChannelInfo();
            ChannelInfo clciSource2 = new ChannelInfo();
            ChannelInfo clciSource3 = new ChannelInfo();
            if (m_anSourceChannels.Length >= 1)
            {
                // Here source channel numbers are used directly as indices, with no
                // DS.nPreFunctionBase offset.
                clciSource1 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[0]];
            }
            if (m_anSourceChannels.Length >= 2)
            {
                clciSource2 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[1]];
            }
            if (m_anSourceChannels.Length >= 3)
            {
                clciSource3 = (ChannelInfo)DS.alChannelInfo[m_anSourceChannels[2]];
            }

            ChannelInfo clciDest = (ChannelInfo)DS.alChannelInfo[m_nChannel];

            int nLoop;
            int nNoDataPts;

            // The point count follows the first source's nDataSize; with no sources it falls back
            // to DS.GetMaxChannelSize().
            if (m_anSourceChannels.Length >= 1)
            {
                nNoDataPts = clciSource1.nDataSize;
            }
            else
            {
                nNoDataPts = DS.GetMaxChannelSize();
            }

            for (nLoop = 0; nLoop < nNoDataPts; nLoop++)
            {
                if (m_anSourceChannels.Length >= 1)
                {
                    afSourceData[0] = clciSource1.fData[nLoop];
                }
                if (m_anSourceChannels.Length >= 2)
                {
                    afSourceData[1] = clciSource2.fData[nLoop];
                }
                if (m_anSourceChannels.Length >= 3)
                {
                    afSourceData[2] = clciSource3.fData[nLoop];
                }
                TimeSpan ts;
                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    ts = new TimeSpan(DS.tsInterval.Ticks * nLoop);
                }
                else
                {
                    if (DS.nDataMode == DS.DataModeType.Timestamp) ts = new TimeSpan(DS.atsTimeStamps[nLoop].Ticks);
                    else ts = TimeSpan.Zero;
                }

                try
                {
                    clciDest.fData[nLoop] = DoCalculation(nLoop, afSourceData, ts);
                }
                catch (Exception)
                {
                    clciDest.fData[nLoop] = float.NaN;
                }

                if (m_bAutoMinMax && !Single.IsNaN(clciDest.fData[nLoop]))
                {
                    m_fMin = Math.Min(m_fMin, clciDest.fData[nLoop]);
                    m_fMax = Math.Max(m_fMax, clciDest.fData[nLoop]);

                    clciDest.fDefaultMin = m_fMin;
                    clciDest.fDefaultMax = m_fMax;
                    clciDest.fMin = m_fMin;
                    clciDest.fMax = m_fMax;
                }
            }

            // nDataSize is set once after the loop, so DoStopModifications sees the final length.
            clciDest.nDataSize = nNoDataPts;
            DS.alChannelInfo[m_nChannel] = clciDest;

            DoStopModifications();
        }
        /// <summary>
        /// Overrides map one reading's source values and time to a result; returning NaN marks a
        /// gap, and any thrown exception becomes NaN in the callers.
        /// </summary>
        protected virtual float DoCalculation(int nReading, float[] afSourceData,TimeSpan ts)
        {
            MessageBox.Show("Should not be called");
            return 0;
        }

        /// <summary>
        /// Adjustment hook called at the end of DoPost; the base version changes nothing and
        /// returns false.
        /// </summary>
        public virtual bool DoStopModifications()
        {            
            return false;
        }
    }
}
