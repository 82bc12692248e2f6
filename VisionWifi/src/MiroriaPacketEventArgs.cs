/*
 * Carries one received payload; the constructor stores the given array itself and the property
 * returns it read-only.
 */
using System;

namespace VisionWifi
{
    public class MiroriaPacketEventArgs
    {
        private Byte[] _Packet;

        public Byte[] Packet
        {
            get
                {
                    return _Packet;
                }
        }

        public MiroriaPacketEventArgs(Byte[] Packet)
        {
            _Packet = Packet;
            
        }
    }
}
