/*
 * Checks that a payload split by FormatForTransfer comes back whole through AddFragment. Each
 * fragment is passed only as its RawBytes, parsed on the receiving side first, and the tests cover
 * refusing fragments that belong to another packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisionBluetooth;
using Xunit;

namespace VisionBluetooth.Tests
{
    public class MIRORIAPacketTests
    {
        static byte[] Bytes(int count)
        {
            // A varied but repeatable pattern: a count of 3 gives 1, 8, 15, and the byte cast
            // wraps, so i = 37 gives 260, stored as 4.
            return Enumerable.Range(0, count).Select(i => (byte)(i * 7 + 1)).ToArray();
        }

        /// <summary>
        /// Sends each fragment through its raw bytes, as a receiver gets them, so reassembly never
        /// sees the sender's objects.
        /// </summary>
        static MIRORIAFragment Parse(MIRORIAFragment sent)
        {
            MIRORIAFragment received = new MIRORIAFragment();
            Assert.True(received.ParseFragment(sent.RawBytes));
            return received;
        }

        // A reply is cut into fragments that fit one attribute value and put back together whatever
        // order they arrive in; the packet is whole only with the last one.
        [Theory]
        [InlineData(0, 1)]
        [InlineData(15, 1)]
        [InlineData(16, 2)]
        [InlineData(300, 20)]
        public void FragmentsFitAnAttributeAndReassemble(int length, int fragments)
        {
            MIRORIAPacket sent = new MIRORIAPacket();
            sent.FormatForTransfer(Bytes(length), 42);
            List<MIRORIAFragment> parts = sent.Fragments.ToList();
            // Even an empty payload makes one fragment.
            Assert.Equal(fragments, parts.Count);
            Assert.All(parts, f => Assert.InRange(f.RawBytes.Length, 5, MIRORIAPacket.MAX_FRAGMENT_SIZE));

            MIRORIAPacket received = new MIRORIAPacket();
            // Reversing sends the last fragment first, so the packet must not count as full on
            // that fragment alone.
            parts.Reverse();
            for (int i = 0; i < parts.Count; i++)
            {
                Assert.False(received.FullPacket);
                Assert.True(received.AddFragment(Parse(parts[i])));
            }
            Assert.True(received.FullPacket);
            Assert.Equal(42, received.PacketID);
            Assert.Equal(Bytes(length), received.Payload);
        }

        // A fragment of another packet, or one that disagrees on the count, is refused; a repeated
        // fragment does not count twice.
        [Fact]
        public void RefusesFragmentsOfAnotherPacket()
        {
            MIRORIAPacket first = new MIRORIAPacket();
            first.FormatForTransfer(Bytes(40), 1);
            MIRORIAPacket other = new MIRORIAPacket();
            other.FormatForTransfer(Bytes(40), 2);
            MIRORIAPacket shorter = new MIRORIAPacket();
            shorter.FormatForTransfer(Bytes(20), 1);

            MIRORIAPacket received = new MIRORIAPacket();
            Assert.True(received.AddFragment(Parse(first.Fragments.First())));
            // The repeated fragment is accepted, yet the packet is still not full at the end.
            Assert.True(received.AddFragment(Parse(first.Fragments.First())));
            Assert.False(received.AddFragment(Parse(other.Fragments.Last())));
            // This one has the same packet id, but its fragment count differs, so it is refused.
            Assert.False(received.AddFragment(Parse(shorter.Fragments.Last())));
            Assert.False(received.FullPacket);
            Assert.False(new MIRORIAPacket().AddFragment(new MIRORIAFragment()));
            // Three bytes are fewer than the 5 that every formatted fragment has.
            Assert.False(new MIRORIAFragment().ParseFragment(new byte[] { 1, 0, 0 }));
        }
    }
}
