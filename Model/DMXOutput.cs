using GalaSoft.MvvmLight;
using System;

using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Messaging;

namespace Model
{
    /// <summary>
    /// Contains the DMX channels of a device. Every cell denotes a single DMX Channel.
    /// </summary>
    [Serializable]
    public class DMXOutput : ObservableObject, ISerializable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="isLocal"></param>
        public DMXOutput(int channels, bool isLocal = false)
        {
            // IsLocal only decides which sync message the indexer setter sends. It is not
            // serialized, so a deserialized instance keeps false.
            IsLocal = isLocal;
            dmx_Address = new byte[channels];
            for (int i = 0; i < channels; i++)
            {
                // Every channel starts at full value 255, not 0.
                dmx_Address[i] = 255;
            }
        }

        /// <summary>
        /// Constructor depending on Serialization 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public DMXOutput(SerializationInfo info, StreamingContext ctxt)
        {
            // Entries are matched by name and unknown names are skipped. A missing "dmx_Address"
            // leaves the empty array from the field initializer, giving Channels 0.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "dmx_Address":
                        dmx_Address = (byte[])entry.Value;
                        break;
                }
            }
        }

        private byte[] dmx_Address = new byte[0];

        /// <summary>
        /// This method returns the value to an correspanding index. 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte this[int index] 
        {
            get
            {
                // An index at or past the end reads as 0, but a negative index still throws.
                if (index < dmx_Address.Length)
                {
                    return dmx_Address[index];
                }
                return 0;
            }
            set
            {
                if (value < 0)
                    value = 0;
                else if (value > 255)
                    value = 255;
                // There is no bounds guard here, so an index outside 0..Channels-1 throws before
                // any message is sent.
                dmx_Address[index] = value;
                if(IsLocal)
                    Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.SyncLocalDevices));
                else
                    Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.SyncSelectedDevices));

                // "Item[]" is the property name WPF bindings listen to for indexer changes.
                RaisePropertyChanged("Item[]");
            }
        }

        private bool IsLocal { set; get; }

        /// <summary>
        /// Returns the number of DMX channels for this device.
        /// </summary>
        public int Channels { get { return dmx_Address.Length; } }
        
        /// <summary>
        /// Updates the value. This method is needed because the setter will trigger an property changed event.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        public void UpdateValue(byte value, int index)
        {
            // Writes without any message or change notification. An index past the end is ignored,
            // while a negative one throws.
            if (index < Channels)
                dmx_Address[index] = value;
        }

        /// <summary>
        /// Defines the serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("dmx_Address", dmx_Address);
        }
    }
}
