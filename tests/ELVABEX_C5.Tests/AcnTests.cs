/*
 * Checks the ACN singleton's E1.31 (sACN) output by joining the universe's multicast group on
 * loopback and reading the bytes of each packet that arrives. Each test first calls Init with
 * loopback and opens its listeners before sending, because a datagram sent before the socket joins
 * the group is not received. The fixed-address test also checks the order of the address-setting
 * calls: while a setting stream runs, ordinary frames are held back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ACNHandler;
using Xunit;

namespace ELVABEX_C5.Tests
{
    /// <summary>
    /// Every class in the "Shared singletons" collection runs one at a time, so no other test uses
    /// the same singletons or the same multicast port at the same moment.
    /// </summary>
    [Collection("Shared singletons")]
    public class AcnTests
    {
        /// <summary>
        /// Listens on loopback to the multicast group of a universe.
        /// </summary>
        private static UdpClient Listen(ushort universe)
        {
            // The E1.31 group is 239.255 followed by the universe's high and low bytes, so
            // universe 3 gives 239.255.0.3. Port 5568 is the sACN port.
            IPAddress group = new IPAddress(new byte[] { 239, 255, (byte)(universe >> 8), (byte)universe });
            UdpClient listener = new UdpClient(new IPEndPoint(group, 5568));
            listener.JoinMulticastGroup(group, IPAddress.Loopback);
            // With a 6 s timeout, Receive throws a SocketException instead of blocking forever
            // when no packet comes.
            listener.Client.ReceiveTimeout = 6000;
            return listener;
        }

        private static byte[] Receive(UdpClient listener)
        {
            IPEndPoint from = null;
            return listener.Receive(ref from);
        }

        /// <summary>
        /// Builds channels + 1 bytes, where byte i is i * 3 cut to a byte. Frame(10) gives 0, 3, …,
        /// 30, eleven bytes in all. In Frame(512) the values wrap, so i = 86 gives 258, which is
        /// stored as 2.
        /// </summary>
        private static byte[] Frame(int channels)
        {
            return Enumerable.Range(0, channels + 1).Select(i => (byte)(i * 3)).ToArray();
        }

        [Fact]
        public void SendACNSendsAnE131Packet()
        {
            ACN.Instance.Init(IPAddress.Loopback);
            using (UdpClient listener = Listen(1))
            {
                byte[] frame = Frame(10);
                ACN.Instance.SendACN(frame, 1);

                byte[] packet = Receive(listener);
                // The header is 126 bytes, ending with the start code at offset 125. The frame's
                // bytes from index 1 follow it, so 10 channels make 136 bytes.
                Assert.Equal(126 + 10, packet.Length);
                // The ACN packet identifier sits at offset 4 and is 12 bytes long.
                Assert.Equal("ASC-E1.17\0\0\0", Encoding.ASCII.GetString(packet, 4, 12));
                // The universe number is big-endian at offsets 113–114.
                Assert.Equal(0, packet[113]);
                Assert.Equal(1, packet[114]);
                // The property value count at 123–124 is the start code plus 10 channels, which is
                // 11.
                Assert.Equal(11, (packet[123] << 8) + packet[124]);
                Assert.Equal(0, packet[125]);
                Assert.Equal(frame.Skip(1), packet.Skip(126));

                // Root, framing and DMP layers each state their length up to the packet's end, under the flags 0x7
                foreach (int layer in new[] { 16, 38, 115 })
                    Assert.Equal(0x7000 + packet.Length - layer, (packet[layer] << 8) + packet[layer + 1]);

                // A second send must raise the sequence number at offset 111 by one. The byte cast
                // makes 255 wrap to 0.
                ACN.Instance.SendACN(frame, 1);
                Assert.Equal((byte)(packet[111] + 1), Receive(listener)[111]);

                // A full frame is 126 + 512 = 638 bytes. The root layer at 16 states 638 − 16 =
                // 622 = 0x26E, giving 0x726E with the flags. The framing layer at 38 states 600 =
                // 0x258. The DMP layer at 115 states 523 = 0x20B.
                ACN.Instance.SendACN(Frame(512), 1);
                packet = Receive(listener);
                Assert.Equal(638, packet.Length);
                Assert.Equal(new byte[] { 0x72, 0x6e }, packet.Skip(16).Take(2));
                Assert.Equal(new byte[] { 0x72, 0x58 }, packet.Skip(38).Take(2));
                Assert.Equal(new byte[] { 0x72, 0x0b }, packet.Skip(115).Take(2));
            }
        }

        [Fact]
        public void SendACNSendsNothingForOneByteOrUniverseZero()
        {
            ACN.Instance.Init(IPAddress.Loopback);
            using (UdpClient listener = Listen(1))
            using (UdpClient universeZero = Listen(0))
            {
                // The shorter timeout keeps the expected SocketException quick.
                universeZero.Client.ReceiveTimeout = 300;
                ACN.Instance.SendACN(new byte[] { 0 }, 1);
                ACN.Instance.SendACN(Frame(4), 0);
                ACN.Instance.SendACN(Frame(4), 1);

                // A frame of one byte (start code only) and universe 0 must send nothing. So the
                // first packet on universe 1 is the 4-channel frame, 130 bytes long.
                Assert.Equal(126 + 4, Receive(listener).Length);
                Assert.Throws<SocketException>(() => Receive(universeZero));
            }
        }

        [Fact]
        public void FixedAddressSettingHoldsTheDmxOutput()
        {
            ACN.Instance.Init(IPAddress.Loopback);
            using (UdpClient listener = Listen(3))
            {
                ACN.Instance.sendSetAddress(300, 3);
                // Gives the address stream time to start before an ordinary frame is sent.
                Thread.Sleep(300);
                ACN.Instance.SendACN(Frame(4), 3);

                for (int i = 0; i < 20; i++)
                {
                    byte[] packet = Receive(listener);
                    // The next 20 packets are all address packets and none is the 130-byte frame.
                    // Each is 194 bytes with start code 0x01, the address 300 at 147–148, and a
                    // counter at 193 that counts 0, 1, 2, ….
                    Assert.Equal(194, packet.Length);
                    Assert.Equal(0x01, packet[125]);
                    Assert.Equal(300, (packet[147] << 8) + packet[148]);
                    Assert.Equal(i, packet[193]);
                }

                ACN.Instance.sendStopAddressSetting(3);
                for (int i = 0; i < 20; i++)
                {
                    byte[] packet = Receive(listener);
                    // After the stop, 20 packets with start code 186 follow, and their counter
                    // starts again at 0.
                    Assert.Equal(186, packet[125]);
                    Assert.Equal(i, packet[193]);
                }
                ACN.Instance.SendACN(Frame(4), 3);

                // The test expects the frame sent right after the stop to be dropped. After 3.7 s,
                // the next queued packet must be the 5-channel frame of 131 bytes.
                Thread.Sleep(3700);
                ACN.Instance.SendACN(Frame(5), 3);
                Assert.Equal(126 + 5, Receive(listener).Length);
            }
        }
    }
}
