/*
 * Checks the timer calls from VisionInterface. A periodic event and a one-shot event are set
 * together and counted with Interlocked increments. The periodic one is killed after about a
 * second, and the count is checked again after a further pause.
 */
using System;
using System.Threading;
using VisionInterface;
using Xunit;

namespace VisionApps.Tests
{
    public class VisionInterfaceTests
    {
        // I1: a 100 ms periodic timer calls back about ten times a second and stops at timeKillEvent;
        // a one-shot calls back once.
        [Fact]
        public void PeriodicAndOneShotCallbacks()
        {
            int periodic = 0, oneShot = 0;
            Win32TimingFunctions.TIMECALLBACK tick = (id, msg, user, dw1, dw2) => Interlocked.Increment(ref periodic);
            Win32TimingFunctions.TIMECALLBACK once = (id, msg, user, dw1, dw2) => Interlocked.Increment(ref oneShot);

            uint timer = Win32TimingFunctions.timeSetEvent(100, 10, tick, IntPtr.Zero, Win32TimingFunctions.EVENT_TYPE.TIME_PERIODIC);
            uint single = Win32TimingFunctions.timeSetEvent(50, 10, once, IntPtr.Zero, Win32TimingFunctions.EVENT_TYPE.TIME_ONESHOT);
            Assert.NotEqual(0u, timer);
            Assert.NotEqual(0u, single);
            // At 100 ms, a 1050 ms wait allows about ten ticks; the range of 8 to 11 leaves room
            // for timing jitter.
            Thread.Sleep(1050);
            Assert.Equal(0u, Win32TimingFunctions.timeKillEvent(timer));
            int counted = periodic;
            // A further 300 ms with no change in the count shows that timeKillEvent stopped the
            // calls.
            Thread.Sleep(300);

            Assert.InRange(counted, 8, 11);
            Assert.Equal(counted, periodic);
            Assert.Equal(1, oneShot);
            // Keeps both delegates reachable until this point so they cannot be collected while a
            // timer may still call them.
            GC.KeepAlive(tick);
            GC.KeepAlive(once);
        }
    }
}
