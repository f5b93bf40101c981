using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using LogHandler;
using System.Diagnostics;

namespace ACNHandler
{
    /// <summary>
    /// Sends DMX frames as ACN data packets over UDP multicast from one socket for the whole
    /// process. Socket rebuilds in Init, ordinary sends and the address-setting bursts all run
    /// under the static locker, so a socket send never overlaps a close or rebind.
    /// </summary>
    public sealed class ACN
    {
        /// <summary>
        /// volatile, so the second null check in Instance sees a fully built object published by
        /// another thread.
        /// </summary>
        private static volatile ACN instance = null;
        private static object lockInstance = new object();

        public static ACN Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockInstance)
                    {
                        if (instance == null)
                        {
                            instance = new ACN();
                        }
                    }
                }
                return instance;
            }
        }

        private ACN()
        {

        }

        UdpClient client;
        IPAddress ipSender;
        private static readonly object locker = new object();
        /// <summary>
        /// Sequence number of the last data packet sent on each universe
        /// </summary>
        private readonly Dictionary<UInt16, byte> sequences = new Dictionary<UInt16, byte>();

        /// <summary>
        /// Binds the sending socket to the given local address on port 5568. null closes the
        /// socket, and every send is then skipped until Init gets an address again. Errors are
        /// logged, not thrown.
        /// </summary>
        public void Init(IPAddress ip)
        {
            // The lock without braces guards the whole try/catch.
            lock (locker)
            try
            {
                if (ip == null)
                {
                    if (client != null) client.Close();
                    client = null;
                    ipSender = null;
                    return;
                }

                // IPAddress does not overload !=, so this compares references. An equal address in
                // a new object still closes and rebinds the socket, while the same object does
                // nothing.
                if (ipSender != ip)
                {
                    if (client != null) client.Close();
                    // Cleared before the new bind so that a failed bind leaves client null and
                    // senders skip rather than use a closed socket.
                    client = null;
                    client = new UdpClient(new IPEndPoint(ip, 5568));
                    ipSender = ip;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("ACNHandler Init: " + ex);
            }
        }

        /// <summary>
        /// Set by the sendSetAddress thread and cleared only by the sendStopAddressSetting thread
        /// after its closing pause. While it is set, SendACN drops frames.
        /// </summary>
        bool SETTINGUP = false;
        /// <summary>
        /// data[0] is never sent: the slots come from data[1..] and the start code is always 0x00.
        /// Nothing is sent unless data has at least two bytes and universe is nonzero. data must
        /// not be null, as it is read outside any try. At most 513 bytes fit, and a longer array
        /// makes the copy throw, which is logged and sends nothing.
        /// </summary>
        public void SendACN(byte[] data, UInt16 universe)
        {
            if (SETTINGUP) return;
            if (data.Length > 1 && universe > 0) sendACNPacket(data, data.Length - 1, 0x00, universe);
        }

        /// <summary>
        /// Builds 126 header bytes followed by size slots and sends only size + 126 bytes. Each
        /// layer length counts from its own flags field to the packet end, with 0x7 in the top
        /// nibble. For size 512: root 622 (0x72 0x6E), framing 600 (0x72 0x58), DMP 523 (0x72
        /// 0x0B), value count 513, 638 bytes sent.
        /// </summary>
        private void sendACNPacket(byte[] payload, int size , byte startbyte , UInt16 universe=1)
        {
            if (!(client == null || universe <= 0))
            {
                lock (locker)
                {
                    try
                    {
                        Byte[] DataToSend = new Byte[126 + 512];//Zeroed by default, we then just add from source

                        //Root Layer
                        DataToSend[0] = 0x00;//tPreAmble Size
                        DataToSend[1] = 0x10;//tPreAmble Size
                        DataToSend[2] = 0x00;//tPostAmble Size
                        DataToSend[3] = 0x00;//tPostAmble Size
                        //ACN Packet Identifier (12)
                        DataToSend[4] = 0x41;//A
                        DataToSend[5] = 0x53;//S
                        DataToSend[6] = 0x43;//C
                        DataToSend[7] = 0x2D;//-
                        DataToSend[8] = 0x45;//E
                        DataToSend[9] = 0x31;//1
                        DataToSend[10] = 0x2E;//.
                        DataToSend[11] = 0x31;//1
                        DataToSend[12] = 0x37;//7
                        DataToSend[13] = 0x00;//NULL
                        DataToSend[14] = 0x00;//NULL
                        DataToSend[15] = 0x00;//NULL
                        //Root Layer Flags and Length, 16bit, flags=0x7, length from here to the end of the packet
                        DataToSend[16] = (byte)(0x70 | ((size + 110) >> 8));
                        DataToSend[17] = (byte)(size + 110);
                        //Root Vector 32bits, 4 bytes (at byte 18) (VECTOR_ROOT_E131_DATA  = 0x00000004)
                        DataToSend[18] = 0x00;
                        DataToSend[19] = 0x00;
                        DataToSend[20] = 0x00;
                        DataToSend[21] = 0x04;//0x4 is data packet
                        //16 byte CID, bytes 22-37
                        DataToSend[22] = 0x01;
                        DataToSend[23] = 0x02;
                        DataToSend[24] = 0x03;
                        DataToSend[25] = 0x04;
                        DataToSend[26] = 0x05;
                        DataToSend[27] = 0x06;
                        DataToSend[28] = 0x07;
                        DataToSend[29] = 0x08;
                        DataToSend[30] = 0x09;
                        DataToSend[31] = 0x10;
                        DataToSend[32] = 0x11;
                        DataToSend[33] = 0x12;
                        DataToSend[34] = 0x00;
                        DataToSend[35] = 0x00;
                        DataToSend[36] = 0x00;
                        DataToSend[37] = 0x00;

                        //Framing Layer Flags and Length, 16bit, flags=0x7, length from here to the end of the packet
                        DataToSend[38] = (byte)(0x70 | ((size + 88) >> 8));
                        DataToSend[39] = (byte)(size + 88);
                        //Framing Vector 32bits, 4 bytes (at byte 40)
                        DataToSend[40] = 0x00;
                        DataToSend[41] = 0x00;
                        DataToSend[42] = 0x00;
                        DataToSend[43] = 0x02;
                        //UINT8 - Source Name, 64 bytes null terminated, UTF-8, offset 44
                        //We Skip this, is zeroes
                        //UINT8, Priority, 108
                        DataToSend[108] = 0x64;
                        //UINT16, Reserved 109-110, zeroes
                        DataToSend[109] = 0x00;
                        DataToSend[110] = 0x00;
                        //UINT8, Sequence, 111, one more than the universe's last packet
                        byte sequence;
                        // A universe not seen yet yields 0 here, so its first packet carries 1.
                        // The byte cast wraps 255 to 0. The dictionary is only touched under
                        // locker.
                        sequences.TryGetValue(universe, out sequence);
                        DataToSend[111] = sequences[universe] = (byte)(sequence + 1);
                        //UINT8, Options Flags 112
                        DataToSend[112] = 0x00;
                        //UINT16, Universe 113-114
                        DataToSend[113] = (byte)(universe >> 8);
                        DataToSend[114] = (byte)universe;
                        //DMP Layer Flags and Length, 16bit, flags=0x7, length from here to the end of the packet
                        DataToSend[115] = (byte)(0x70 | ((size + 11) >> 8));
                        DataToSend[116] = (byte)(size + 11);
                        //DMP Vector, 1 byte
                        DataToSend[117] = 0x02;
                        //UINT8 - Address Type & Data Type
                        DataToSend[118] = 0xa1;
                        //First Property Address 0 16bits
                        DataToSend[119] = 0x00;
                        DataToSend[120] = 0x00;
                        //Address Increment 16 bit
                        DataToSend[121] = 0x00;
                        DataToSend[122] = 0x01;
                        //Property value count, 16 bit (1 byte start code plus data)
                        DataToSend[123] = (byte)((size + 1) / 256);
                        DataToSend[124] = (byte)(size + 1);

                        //Property values, start code first, then the data
                        DataToSend[125] = startbyte;
                        Array.Copy(payload, 1, DataToSend, 126, size);

                        // The destination is the multicast group 239.255.<universe high
                        // byte>.<universe low byte>, port 5568.
                        client.Send(DataToSend, size + 126, new System.Net.IPEndPoint(new System.Net.IPAddress(new byte[] { 0xef, 0xff, (byte)(universe >> 8), (byte)(universe) }), 5568));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Instance.Log("ACNHandler sendACNPacket: " + ex);
                    }
                    
                }
            }
        }
        /// <summary>
        /// Returns at once and starts a background thread that waits 3.5 s, then sends 20 copies of
        /// a fixed frame carrying value, high byte first, on universe. The thread holds locker
        /// throughout, so Init and sendACNPacket wait about 3.7 s. SETTINGUP is set first, so
        /// SendACN drops frames until sendStopAddressSetting clears it.
        /// </summary>
        public void sendSetAddress(UInt16 value, UInt16 universe=1)
        {
           
            if (client != null)
            {
                try
                {



                    Byte[] DataToSend = new Byte[126 + 512];//Zeroed by default, we then just add from source

                    //Root Layer
                    DataToSend[0] = 0x00;//tPreAmble Size
                    DataToSend[1] = 0x10;//tPreAmble Size
                    DataToSend[2] = 0x00;//tPostAmble Size
                    DataToSend[3] = 0x00;//tPostAmble Size
                    //ACN Packet Identifier (12)
                    DataToSend[4] = 0x41;//A
                    DataToSend[5] = 0x53;//S
                    DataToSend[6] = 0x43;//C
                    DataToSend[7] = 0x2D;//-
                    DataToSend[8] = 0x45;//E
                    DataToSend[9] = 0x31;//1
                    DataToSend[10] = 0x2E;//.
                    DataToSend[11] = 0x31;//1
                    DataToSend[12] = 0x37;//7
                    DataToSend[13] = 0x00;//NULL
                    DataToSend[14] = 0x00;//NULL
                    DataToSend[15] = 0x00;//NULL
                    //Root Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[16] = 0x72;
                    DataToSend[17] = 0x6e;
                    //Root Vector 32bits, 4 bytes (at byte 18) (VECTOR_ROOT_E131_DATA  = 0x00000004)
                    DataToSend[18] = 0x00;
                    DataToSend[19] = 0x00;
                    DataToSend[20] = 0x00;
                    DataToSend[21] = 0x04;//0x4 is data packet
                    //16 byte CID, bytes 22-37
                    DataToSend[22] = 0x01;
                    DataToSend[23] = 0x02;
                    DataToSend[24] = 0x03;
                    DataToSend[25] = 0x04;
                    DataToSend[26] = 0x05;
                    DataToSend[27] = 0x06;
                    DataToSend[28] = 0x07;
                    DataToSend[29] = 0x08;
                    DataToSend[30] = 0x09;
                    DataToSend[31] = 0x10;
                    DataToSend[32] = 0x11;
                    DataToSend[33] = 0x12;
                    DataToSend[34] = 0x00;
                    DataToSend[35] = 0x00;
                    DataToSend[36] = 0x00;
                    DataToSend[37] = 0x00;
                    //Framing Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[38] = 0x72;
                    DataToSend[39] = 0x58;
                    //Framing Vector 32bits, 4 bytes (at byte 40)
                    DataToSend[40] = 0x00;
                    DataToSend[41] = 0x00;
                    DataToSend[42] = 0x00;
                    DataToSend[43] = 0x02;
                    //UINT8 - Source Name, 64 bytes null terminated, UTF-8, offset 44
                    //We Skip this, is zeroes
                    //UINT8, Priority, 108
                    DataToSend[108] = 0x64;
                    //UINT16, Reserved 109-110, zeroes
                    DataToSend[109] = 0x00;
                    DataToSend[110] = 0x00;
                    //UINT8, Sequence, 111
                    DataToSend[111] = 0x00;
                    //UINT8, Options Flags 112
                    DataToSend[112] = 0x00;
                    //UINT16, Universe 113-114
                    DataToSend[113] = (byte)(universe >> 8);
                    DataToSend[114] = (byte)(universe);
                    //DMP Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[115] = 0x72;
                    DataToSend[116] = 0x0B;
                    //DMP Vector, 1 byte
                    DataToSend[117] = 0x02;
                    //UINT8 - Address Type & Data Type
                    DataToSend[118] = 0xa1;
                    //First Property Address 0 16bits
                    DataToSend[119] = 0x00;
                    DataToSend[120] = 0x00;
                    //Address Increment 16 bit
                    DataToSend[121] = 0x00;
                    DataToSend[122] = 0x01;
                    //Property value count, 16 bit
                    DataToSend[123] = 0x00;
                    // 0x44 is 68 values, covering offsets 125 to 192.
                    DataToSend[124] = 0x44; //ABS

                    //Property values
                    string text = "sSet Fixed DMX AddressTT";
                    char[] chars = text.ToCharArray();
                    chars[0] = (char)186;
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                    byte[] startbyte = encoding.GetBytes(chars);
                    // Byte 0 becomes the start code at offset 125, replacing whatever the encoder
                    // produced for chars[0].
                    startbyte[0] = 0x01;

                    //Adress Value Setting
                    startbyte[22] = (byte)(value >> 8);
                    startbyte[23] = (byte)value;


                    Array.Copy(startbyte, 0, DataToSend, 125, chars.Length);


                    // DataToSend is built per call, so the closure's writes to byte 193 touch no
                    // other call's packet.
                    System.Threading.Thread thread1 = new System.Threading.Thread(delegate ()
                    {
                        lock (locker)
                        {
                            System.Diagnostics.Stopwatch stopwatch1 = new Stopwatch();
                            SETTINGUP = true;
                            stopwatch1.Start();
                            // Polls the stopwatch with 1 ms sleeps for 3.5 s while still holding
                            // locker.
                            while (stopwatch1.Elapsed.TotalMilliseconds < 3500) { System.Threading.Thread.Sleep(1); }


                            

                            for (int i = 0; i < 20; i++)
                            {
                                try
                                {
                                    //Property Sequency
                                    DataToSend[193] = (byte)i;

                                    // Only the first 194 bytes go out. A failed send is logged and
                                    // the loop moves on to the next repeat.
                                    client.Send(DataToSend, 194, new System.Net.IPEndPoint(new System.Net.IPAddress(new byte[] { 0xef, 0xff, (byte)(universe >> 8), (byte)(universe) }), 5568));

                                    System.Threading.Thread.Sleep(10);
                                }
                                catch (Exception ex)
                                { ErrorLog.Instance.Log("ACNHandler sendSetAddress loop: " + ex); }

                            }

                        }

                    });

                    thread1.IsBackground = true;
                    thread1.Start();

                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("ACNHandler sendSetAddress: " + ex);
                }
            }
        }

        /// <summary>
        /// Sends 20 copies of the stop frame on a background thread with the same header as
        /// sendSetAddress. Still holding locker, it then waits 3.5 s before clearing SETTINGUP, so
        /// SendACN resumes only after that pause.
        /// </summary>
        public void sendStopAddressSetting(UInt16 universe=1)
        {
            if (client != null)
            {
                try
                {
                    Byte[] DataToSend = new Byte[126 + 512];//Zeroed by default, we then just add from source

                    //Root Layer
                    DataToSend[0] = 0x00;//tPreAmble Size
                    DataToSend[1] = 0x10;//tPreAmble Size
                    DataToSend[2] = 0x00;//tPostAmble Size
                    DataToSend[3] = 0x00;//tPostAmble Size
                    //ACN Packet Identifier (12)
                    DataToSend[4] = 0x41;//A
                    DataToSend[5] = 0x53;//S
                    DataToSend[6] = 0x43;//C
                    DataToSend[7] = 0x2D;//-
                    DataToSend[8] = 0x45;//E
                    DataToSend[9] = 0x31;//1
                    DataToSend[10] = 0x2E;//.
                    DataToSend[11] = 0x31;//1
                    DataToSend[12] = 0x37;//7
                    DataToSend[13] = 0x00;//NULL
                    DataToSend[14] = 0x00;//NULL
                    DataToSend[15] = 0x00;//NULL
                    //Root Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[16] = 0x72;
                    DataToSend[17] = 0x6e;
                    //Root Vector 32bits, 4 bytes (at byte 18) (VECTOR_ROOT_E131_DATA  = 0x00000004)
                    DataToSend[18] = 0x00;
                    DataToSend[19] = 0x00;
                    DataToSend[20] = 0x00;
                    DataToSend[21] = 0x04;//0x4 is data packet
                    //16 byte CID, bytes 22-37
                    DataToSend[22] = 0x01;
                    DataToSend[23] = 0x02;
                    DataToSend[24] = 0x03;
                    DataToSend[25] = 0x04;
                    DataToSend[26] = 0x05;
                    DataToSend[27] = 0x06;
                    DataToSend[28] = 0x07;
                    DataToSend[29] = 0x08;
                    DataToSend[30] = 0x09;
                    DataToSend[31] = 0x10;
                    DataToSend[32] = 0x11;
                    DataToSend[33] = 0x12;
                    DataToSend[34] = 0x00;
                    DataToSend[35] = 0x00;
                    DataToSend[36] = 0x00;
                    DataToSend[37] = 0x00;
                    //Framing Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[38] = 0x72;
                    DataToSend[39] = 0x58;
                    //Framing Vector 32bits, 4 bytes (at byte 40)
                    DataToSend[40] = 0x00;
                    DataToSend[41] = 0x00;
                    DataToSend[42] = 0x00;
                    DataToSend[43] = 0x02;
                    //UINT8 - Source Name, 64 bytes null terminated, UTF-8, offset 44
                    //We Skip this, is zeroes
                    //UINT8, Priority, 108
                    DataToSend[108] = 0x64;
                    //UINT16, Reserved 109-110, zeroes
                    DataToSend[109] = 0x00;
                    DataToSend[110] = 0x00;
                    //UINT8, Sequence, 111
                    DataToSend[111] = 0x00;
                    //UINT8, Options Flags 112
                    DataToSend[112] = 0x00;
                    //UINT16, Universe 113-114
                    DataToSend[113] = (byte)(universe >> 8);
                    DataToSend[114] = (byte)universe;
                    //DMP Layer Flags and Length, 16bit, flags=0x7, length
                    DataToSend[115] = 0x72;
                    DataToSend[116] = 0x0B;
                    //DMP Vector, 1 byte
                    DataToSend[117] = 0x02;
                    //UINT8 - Address Type & Data Type
                    DataToSend[118] = 0xa1;
                    //First Property Address 0 16bits
                    DataToSend[119] = 0x00;
                    DataToSend[120] = 0x00;
                    //Address Increment 16 bit
                    DataToSend[121] = 0x00;
                    DataToSend[122] = 0x01;
                    //Property value count, 16 bit
                    DataToSend[123] = 0x00;
                    DataToSend[124] = 0x44; //ABS

                    // 17 characters at offsets 125-141. The rest up to 193 stays zero.
                    string text = "sStop Address Set";
                    char[] chars = text.ToCharArray();
                    chars[0] = (char)186;
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                    byte[] startbyte = encoding.GetBytes(chars);
                    // The start code at offset 125 for this frame.
                    startbyte[0] = 186;


                    Array.Copy(startbyte, 0, DataToSend, 125, chars.Length);

                    System.Threading.Thread thread1 = new System.Threading.Thread(delegate ()
                    {
                        lock (locker)
                        {
                            for (int i = 0; i < 20; i++)
                            {
                                try
                                {
                                    //Property Sequency
                                    DataToSend[193] = (byte)i;

                                    client.Send(DataToSend, 194, new System.Net.IPEndPoint(new System.Net.IPAddress(new byte[] { 0xef, 0xff, (byte)(universe >> 8), (byte)(universe) }), 5568));

                                    System.Threading.Thread.Sleep(10);
                                }
                                catch (Exception ex)
                                { ErrorLog.Instance.Log("ACNHandler sendStopAddressSetting loop: " + ex); }
                            }

                            System.Diagnostics.Stopwatch stopwatch1 = new Stopwatch();
                            stopwatch1.Start();
                            while (stopwatch1.Elapsed.TotalMilliseconds < 3500) { System.Threading.Thread.Sleep(1); }
                            // The only place that clears SETTINGUP.
                            SETTINGUP = false;

                        }

                    });

                    thread1.IsBackground = true;
                    thread1.Start();
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("ACNHandler sendStopAddressSetting: " + ex);
                }
            }
        }
    }
}
