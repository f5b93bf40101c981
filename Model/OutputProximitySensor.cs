/*
 * Output for a proximity sensor device, holding two distances limited to 600 through 2900 and the
 * light outputs to apply. When the two distances would cross, each setter moves its own value to
 * one step past the other distance, so they stay apart whichever is set first. Serialization
 * stores the ID, device reference, lights and both distances by name. The deserialising
 * constructor writes the fields directly, so stored distances skip the clamping.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Model
{
    [Serializable]
    public class OutputProximitySensor : ObservableObject, Sensor, Output, ISerializable
    {

        private const int MaxValue = 2900;
        private const int MinValue = 600;

        /// <summary>
        /// Replaced by the stored ID when deserialised, so a sensor keeps its identity across
        /// saves.
        /// </summary>
        private Guid id = Guid.NewGuid();
        public Guid ID
        {
            get { return id; }
        }
        private Guid deviceRef;
        public Guid DeviceRef
        {
            get { return deviceRef; }
            set { deviceRef = value; }
        }

        private int closeUpDistance = MaxValue;
        public int CloseUpDistance
        {
            get { return closeUpDistance; }
            set
            {
                // A value below the far distance, or exactly the minimum, becomes one above the
                // far distance; a value above the maximum is clamped. Example with FarAwayDistance
                // 600: setting 500 stores 601, and setting 3000 stores 2900.
                if (value < FarAwayDistance || value == MinValue)
                    value = FarAwayDistance + 1;
                else if (value > MaxValue)
                    value = MaxValue;
                closeUpDistance = value;
                RaisePropertyChanged("CloseUpDistance");
            }
        }

        private int farAwayDistance = MinValue;
        public int FarAwayDistance
        {
            get { return farAwayDistance; }
            set
            {
                // A value below the minimum is clamped to 600; a value above the close-up
                // distance, or exactly the maximum, becomes one below it. Example with
                // CloseUpDistance 2900: setting 2900 stores 2899, and setting 400 stores 600.
                if (value < MinValue)
                    value = MinValue;
                else if (value > CloseUpDistance || value == MaxValue)
                    value = CloseUpDistance - 1;
                farAwayDistance = value;
                RaisePropertyChanged("FarAwayDistance");
            }
        }

        /// <summary>
        /// Not serialized, so a restored sensor has 0 here, the same value the device constructor
        /// sets.
        /// </summary>
        public double LastProxSet { get; set; }

        private ObservableCollection<OutputLight> outputsToApply = new ObservableCollection<OutputLight>();
        public ObservableCollection<OutputLight> OutputsToApply
        {
            get { return outputsToApply; }
            set
            {
                outputsToApply = value;
                RaisePropertyChanged("OutputsToApply");
            }
        }

        public OutputProximitySensor(Guid _ref)
        {
            deviceRef = _ref;
            LastProxSet = 0;
        }

        public OutputProximitySensor(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "ID":
                        this.id = (Guid)entry.Value;
                        break;
                    case "DeviceRef":
                        this.deviceRef = (Guid)entry.Value;
                        break;
                    case "OutputsToApply":
                        this.outputsToApply = (ObservableCollection<OutputLight>)entry.Value;
                        break;
                    case "CloseUpDistance":
                        this.closeUpDistance = (int)entry.Value;
                        break;
                    case "FarAwayDistance":
                        this.farAwayDistance = (int)entry.Value;
                        break;
                    default:
                        break;
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", this.ID);
            info.AddValue("DeviceRef", this.DeviceRef);
            info.AddValue("OutputsToApply", this.OutputsToApply);
            info.AddValue("CloseUpDistance", this.CloseUpDistance);
            info.AddValue("FarAwayDistance", this.FarAwayDistance);
        }
    }
}
