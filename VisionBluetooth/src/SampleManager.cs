/*
 * Keeps a thread-safe list of samples, each stored as a byte array. Every access locks the list.
 */
using System.Collections;using System.Collections.Generic;

namespace VisionBluetooth
{
    class SampleManager
    {
        private const int MAX_SAMPLES = 4001;
        private List<byte[]> _Samples; //List of samples, store as array of bytes

        public SampleManager()
        {
            _Samples = new List<byte[]>();
        }
        public void AddSample(byte[] Sample)
        {
            lock (_Samples)
            {
                _Samples.Add(Sample);
            }
        }
        /// <summary>
        /// Returns null if Index is past the end.
        /// </summary>
        public byte[] GetSample(int Index)
        {
            byte[] Result=null;
            lock (_Samples)
            {
                if (Index < _Samples.Count)
                    Result = _Samples[Index];
            }
            return Result;
        }
        public void RemoveSamples(int Start, int Count)
        {
            lock (_Samples)
            {
                _Samples.RemoveRange(Start, Count);
            }
        }

        /// <summary>
        /// Keeps every Ratio-th sample starting with the first. For example, with 10 samples and
        /// Ratio 3, indices 0, 3, 6 and 9 remain, so four samples are left.
        /// </summary>
        public void CommpressSamples(int Ratio)
        {
            List<byte[]> TempArray = new List<byte[]>();
            lock (_Samples)
            {
                for (int i = 0; i < _Samples.Count; i = i + Ratio)
                {
                    TempArray.Add(_Samples[i]);
                }
                _Samples = new List<byte[]>();
                _Samples.AddRange(TempArray);
            }           
        }
        public void ClearSamples()
        {
            lock (_Samples)
            {               
               _Samples.Clear();
            }           
        }
    }
}
