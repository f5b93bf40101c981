/*
 * Holds the serial parameters that ProxOutputter applies when it opens a device, plus the lower
 * baud rate used only for break sequences. The constructor sets the defaults and every property
 * can be changed.
 */
namespace ProximityHandler
{
    public class ProxSettings
    {
        public ProxSettings()
        {
            Databits = 8;
            BaudRate = 1000000;
            BaudBreakRate = 500000;
            Stopbits = 0;
            Parity = 0;
            FlowControl = 0;
            Latency = 2;
            Purge = 1;
            RTS = false;
            DTR = false;
            Timeout = 50;
        }

        public byte Databits { get; set; }

        /// <summary>
        /// Half the default BaudRate, so the break byte lasts twice as long.
        /// </summary>
        public uint BaudBreakRate { get; set; }

        public uint BaudRate { get; set; }

        public byte Stopbits { get; set; }

        public byte Parity { get; set; }

        public ushort FlowControl { get; set; }

        public byte Latency { get; set; }

        public byte Purge { get; set; }

        public bool RTS { get; set; }

        public bool DTR { get; set; }

        /// <summary>
        /// Passed as both the read and write timeout to SetTimeouts, in milliseconds.
        /// </summary>
        public uint Timeout { get; set; }
    }
}
