using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Model
{
    /// <summary>
    /// Contains the chosen local setting for this day group
    /// </summary>
    public class LocalLightOutput : ObservableObject, Output
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="output"></param>
        public LocalLightOutput(OutputLight output)
        {
            // Copies the device reference and cycle time from the light output. DMX values go into
            // new DMXOutput objects, so later edits here leave the source output's objects
            // untouched.
            deviceRef = output.DeviceRef;

            cycleTime = output.CycleTime;

            foreach (DMXOutput dmx_Output in output.DMX)
            {
                // Local copies are created with the flag true, while OutputLight creates its
                // blocks with false.
                DMXOutput envOutput = new DMXOutput(dmx_Output.Channels, true);
                for (int i = 0; i < dmx_Output.Channels; i++)
                {
                    envOutput.UpdateValue(dmx_Output[i],i);
                }
                DMX.Add(envOutput);
            }
        }

        private Guid id = Guid.NewGuid();
        private Guid deviceRef;
        private double cycleTime = 10;
        private bool enabled;
        private ObservableCollection<DMXOutput> dmx = new ObservableCollection<DMXOutput>();

        /// <summary>
        /// Returns the GUID
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Specifies the deviceRef.
        /// </summary>
        public Guid DeviceRef
        {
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

        /// <summary>
        /// Updates the enabled state without notifying.
        /// </summary>
        public void UpdateEnabled(bool _enabled)
        {
            // Changes the state without the SyncLocalDevices message or the property notification
            // that the Enabled setter sends.
            enabled = _enabled;
        }

        /// <summary>
        /// Specifies whether this local output is enabled.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                // The sync message goes out after the field is stored and before PropertyChanged,
                // so receivers already see the new value.
                Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.SyncLocalDevices));
                RaisePropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Specifies the time to cycle through the color (only for RGB Devices!)
        /// </summary>
        public void UpdateCycleTime(double time) 
        {
            // Like UpdateEnabled, this skips the sync message and the notification.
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
                Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.SyncLocalDevices));
                RaisePropertyChanged("CycleTime");
            }
        }

        /// <summary>
        /// Updates the DMX output.
        /// </summary>
        /// <param name="dmxOutput"></param>
        public void UpdateDMX(ObservableCollection<DMXOutput> dmxOutput) 
        {
            try
            {
                // The copy is built in a separate collection and assigned only at the end. If
                // copying throws, DMX keeps its previous contents and no change is raised.
                ObservableCollection<DMXOutput> new_dmx = new ObservableCollection<DMXOutput>();
                foreach (DMXOutput dmxOut in dmxOutput)
                {
                    DMXOutput _dmx = new DMXOutput(dmxOut.Channels, true);
                    for (int i  = 0; i < _dmx.Channels; i++)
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
        /// Returns the DMX outputs.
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
    }
}
