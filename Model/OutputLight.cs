using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Model
{
    /// <summary>
    /// This class contains DMX and Cycle-time output.
    /// </summary>
    [Serializable]
    public class OutputLight : ObservableObject, Output, ISerializable
    {
        /// <summary>
        /// Constructor, depending on Reference and channels.
        /// </summary>
        /// <param name="_ref"></param>
        /// <param name="channels"></param>
        public OutputLight(Guid _ref, int channels)
        {
            deviceRef = _ref;
            // Starts with one DMX block of the given channel count, created with the flag false.
            dmx.Add(new DMXOutput(channels, false));
        }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public OutputLight(SerializationInfo info, StreamingContext ctxt)
        {
            // Field initialisers apply first. A stream without a DMX entry leaves an empty
            // collection with no blocks, unlike the other constructor, and a missing CycleTime
            // leaves 10.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "ID":
                        id = (Guid)entry.Value;
                        break;
                    case "DeviceRef":
                        deviceRef = (Guid)entry.Value;
                        break;
                    case "DMX":
                        dmx = (ObservableCollection<DMXOutput>)entry.Value;
                        break;
                    case "CycleTime":
                        cycleTime = (double)entry.Value;
                        break;
                }
            }
        }

        private Guid id = Guid.NewGuid();
        /// <summary>
        /// Returns the Guid.
        /// </summary>
        public Guid ID { get { return id; } }
        private Guid deviceRef;
        /// <summary>
        /// Specifies the Device Ref
        /// </summary>
        public Guid DeviceRef { 
            get
            {
                return deviceRef;
            }
            set
            {
                // Changing DeviceRef raises no notification.
                deviceRef = value;
            }
        }
        private double cycleTime = 10;
        private ObservableCollection<DMXOutput> dmx = new ObservableCollection<DMXOutput>();
        /// <summary>
        /// Specifies the time to cycle through the color (only for RGB Devices!)
        /// </summary>
        public void UpdateCycleTime(double time)
        {
            // Sets the cycle time without sending SyncSelectedDevices or raising CycleTime.
            cycleTime = time;
        }

        /// <summary>
        /// Specifies the time to cycle through the color (only for RGB Devices!)
        /// </summary>
        public double CycleTime
        {
            get { return cycleTime; }
            set
            {
                cycleTime = value;
                // Sends SyncSelectedDevices, whereas LocalLightOutput sends SyncLocalDevices for
                // the same property.
                Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.SyncSelectedDevices));
                RaisePropertyChanged("CycleTime");
            }
        }

        /// <summary>
        /// Updates the DMX output. If the operation fails no DMX output will be transmitted.
        /// </summary>
        /// <param name="dmxOutput"></param>
        public void UpdateDMX(ObservableCollection<DMXOutput> dmxOutput)
        {
            try
            {
                // The copy is built separately and assigned at the end. If copying throws, DMX
                // keeps its previous blocks and no change is raised.
                ObservableCollection<DMXOutput> new_dmx = new ObservableCollection<DMXOutput>();
                foreach (DMXOutput dmxOut in dmxOutput)
                {
                    DMXOutput _dmx = new DMXOutput(dmxOut.Channels, false);
                    for (int i = 0; i < _dmx.Channels; i++)
                    {
                        _dmx.UpdateValue(dmxOut[i], i);
                    }
                    new_dmx.Add(_dmx);
                }
                DMX = new_dmx;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns a list of DMX channels depending on selected device type.
        /// </summary>
        public ObservableCollection<DMXOutput> DMX 
        {
            get { return dmx; }
            set
            {
                dmx = value;
                RaisePropertyChanged("DMX");
            }
        }

        /// <summary>
        /// Defines the serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // The reader matches entries by name, so the order of these calls does not matter.
            info.AddValue("ID", ID);
            info.AddValue("DMX", DMX);
            info.AddValue("DeviceRef", DeviceRef);
            info.AddValue("CycleTime", CycleTime);
        }
    }
}
