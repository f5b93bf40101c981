using System;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Messaging;

namespace Model
{
    /// <summary>
    /// Declaration of day group. Possible for the Base Day and Event Day.
    /// </summary>
    [Serializable]
    public class DayGroup : ObservableObject, ISerializable, iDay
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DayGroup() { }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public DayGroup(SerializationInfo info, StreamingContext ctxt)
        {
            // Field initialisers run first, so missing entries keep their defaults: name "New
            // Group", a 5.0 second fade, an empty Outputs collection and a new ID.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "ID":
                        id = (Guid)entry.Value;
                        break;
                    case "Name":
                        name = (string)entry.Value;
                        break;
                    case "FadeInTime":
                        fadeInTime = (double)entry.Value;
                        break;
                    case "Outputs":
                        outputs = (ObservableCollection<Output>)entry.Value;
                        break;
                }
            }
        }

        private Guid id = Guid.NewGuid();
        private string name = "New Group";
        private ObservableCollection<Output> outputs = new ObservableCollection<Output>();
        /// <summary>
        /// LocalOutputs is not written by GetObjectData, so every deserialized group starts with an
        /// empty local collection.
        /// </summary>
        private ObservableCollection<LocalLightOutput> localOutputs = new ObservableCollection<LocalLightOutput>();
        /// <summary>
        /// Fade time in seconds. The setter has no range check, so zero or negative values are
        /// stored as given.
        /// </summary>
        private double fadeInTime = 5.0;

        /// <summary>
        /// GUID of this day
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Name of this group
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Outputs to set this group active
        /// </summary>
        public ObservableCollection<Output> Outputs
        {
            get { return outputs; }
            set
            {
                // Replacing the collection raises a change for Outputs. Adding or removing items
                // raises only the collection's own events.
                outputs = value;
                RaisePropertyChanged("Outputs");
            }
        }

        /// <summary>
        /// Outputs to set this group active locally
        /// </summary>
        public ObservableCollection<LocalLightOutput> LocalOutputs
        {
            get { return localOutputs; }
            set
            {
                localOutputs = value;
                RaisePropertyChanged("LocalOutputs");
            }
        }

        /// <summary>
        /// Time that specifies the fading the DMX values. The unit is seconds.
        /// </summary>
        public double FadeInTime
        {
            get { return fadeInTime; }
            set
            {
                fadeInTime = value;
                RaisePropertyChanged("FadeInTime");
            }
        }

        /// <summary>
        /// defines the Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("FadeInTime", FadeInTime);
            // Only ID, Name, FadeInTime and Outputs are stored; LocalOutputs is left out.
            info.AddValue("Outputs", Outputs);
        }
    }
}
