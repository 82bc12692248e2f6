/*
 * Holds one channel's settings and sample buffer as public fields; FunctionBase reads its sources
 * and writes its results through fData, nDataSize, the min/max pairs and fDefaultMin/fDefaultMax.
 */
using System.Windows.Forms;

namespace EasySense_Software
{
    public class ChannelInfo
    {
        public string strName;
        public string strUnits;
        public float fMin, fMax;
        public float fDefaultMin, fDefaultMax;
        public string strDefaultName;
        public int nDps;
        public CalroVan.InterfaceBase.SensorClass nSensorClass;
        public float[] fData;
        
        public int nDataSize;
        public bool bUpdating;
        public int nSmooth;
        public float[] fHiddenData;
        public float fGradient,fGradYm1,fGradYp1;
        public float fStatsMin,fStatsMax,fStatsMean,fStatsSD;
        public int nMetersPosition;
    }
}
