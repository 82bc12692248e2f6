/*
 * Checks BGPacket.SplitBytesIntoPackets, which cuts bytes from the module into packets and hands
 * any incomplete tail back through leftOver for the next call.
 */
using VisionBluetooth;
using Xunit;

namespace VisionBluetooth.Tests
{
    public class BGPacketTests
    {
        // Bytes from the module are cut into packets by their length byte; a packet cut off at the end
        // waits for the rest of its bytes.
        [Fact]
        public void SplitsPacketsAndKeepsThePartialTail()
        {
            byte[] leftOver = null;
            // The second byte, 0x03, gives three payload bytes after the four-byte header. The
            // three bytes left after that are fewer than a header, so they come back in leftOver.
            BGPacket[] packets = BGPacket.SplitBytesIntoPackets(
                new byte[] { 0x80, 0x03, 0x02, 0x00, 0xAA, 0xBB, 0xCC, 0x00, 0x02, 0x06 }, ref leftOver);
            Assert.Single(packets);
            Assert.Equal(BGBase.MessageType.Event, packets[0].TheMessageType);
            Assert.Equal(BGBase.ClassID.AttributeDatabase, packets[0].TheClassID);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, packets[0].ThePayload);
            Assert.Equal(new byte[] { 0x00, 0x02, 0x06 }, leftOver);

            // leftOver goes in front of these bytes. That gives 00 02 06 01 with payload 00 00,
            // then 00 00 00 01 with no payload, so nothing remains and leftOver is null.
            packets = BGPacket.SplitBytesIntoPackets(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 }, ref leftOver);
            Assert.Equal(2, packets.Length);
            Assert.Equal(BGBase.ClassID.GenericAccessProfile, packets[0].TheClassID);
            Assert.Equal(1, packets[0].TheCommandID);
            Assert.Equal(new byte[] { 0, 0 }, packets[0].ThePayload);
            Assert.Equal(BGBase.ClassID.System, packets[1].TheClassID);
            Assert.Equal(1, packets[1].TheCommandID);
            Assert.Null(leftOver);
        }
    }
}
