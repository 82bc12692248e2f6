using System.Collections;

namespace VisionBluetooth
{
    /// <summary>
    /// One FIFO holds both byte arrays and MIRORIAPacket objects. Each Get method casts what it
    /// dequeues, so a caller must read with the method that matches what was queued, or the cast
    /// throws.
    /// </summary>
    class QueueManager
    {
        private Queue _JobQueue;
        public QueueManager()
        {
            _JobQueue = new Queue();
        }
        public void Add(byte[] Packet)
        {
            lock (_JobQueue.SyncRoot)
            {
                _JobQueue.Enqueue(Packet);
            }
        }
        public byte[] Get()
        {
            byte[] Result;
            lock (_JobQueue.SyncRoot)
            {
                // An empty queue returns null rather than throwing, so null means nothing is
                // waiting.
                if (_JobQueue.Count > 0)
                    Result = (byte[])_JobQueue.Dequeue();
                else
                    Result = null;
            }
            return Result;
        }
        public void AddPacket(MIRORIAPacket Packet)
        {
            lock (_JobQueue.SyncRoot)
            {
                _JobQueue.Enqueue(Packet);
            }
        }
        public MIRORIAPacket GetPacket()
        {
            MIRORIAPacket Result;
            lock (_JobQueue.SyncRoot)
            {
                if (_JobQueue.Count > 0)
                    Result = (MIRORIAPacket)_JobQueue.Dequeue();
                else
                    Result = null;
            }
            return Result;
        }
    }
}
