using System;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Messaging;

namespace Model
{
    /// <summary>
    /// Delcaration of the standard day.
    /// </summary>
    [Serializable]
    public class DaySplit : ObservableObject, ISerializable, iDay
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DaySplit() { }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public DaySplit(SerializationInfo info, StreamingContext ctxt)
        {
            // Field initialisers apply first, so missing entries keep "Entire Day", a midnight
            // start, a 5.0 second fade and a new ID.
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
                    case "GroupID":
                        // GroupID is written even when null; the nullable cast restores either
                        // null or a Guid.
                        GroupID = (Guid?)entry.Value;
                        break;
                    case "StartTime":
                        // Stored as read, without passing through the StartTime setter's
                        // normalisation.
                        startTime = (TimeSpan)entry.Value;
                        break;
                    case "Outputs":
                        outputs = (ObservableCollection<Output>)entry.Value;
                        break;
                }
            }
        }

        private Guid id = Guid.NewGuid();
        private string name = "Entire Day";
        private TimeSpan startTime = new TimeSpan(00, 00, 00);
        /// <summary>
        /// LocalOutputs is not serialized, so a loaded day starts with none.
        /// </summary>
        private ObservableCollection<LocalLightOutput> localOutputs = new ObservableCollection<LocalLightOutput>();
        private ObservableCollection<Output> outputs = new ObservableCollection<Output>();
        private double fadeInTime = 5.0;

        /// <summary>
        /// GUID of this day.
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Name of this day. The default is "Entire Day".
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        /// <summary>
        /// Specifies when this day will activate. The output will be applied till the next day will activate.
        /// </summary>
        public TimeSpan StartTime
        {
            get { return startTime; }
            set
            {
                // Normalises the value to hours and minutes within one day. The added day keeps
                // negative inputs inside 0..24 h, and days and seconds are dropped. Example:
                // 1.02:30:45 gives 02:30:00; -01:30:00 gives 1 day - 1 h - 30 min = 22:30:00.
                TimeSpan t = new TimeSpan(1, value.Hours, value.Minutes, 00);
                startTime = new TimeSpan(t.Hours, t.Minutes, 00);
                RaisePropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// Outputs to set this day active locally.
        /// </summary>
        public ObservableCollection<LocalLightOutput> LocalOutputs
        {
            get { return localOutputs; }
            set { localOutputs = value; RaisePropertyChanged("LocalOutputs");}
        }

        /// <summary>
        /// This property specifies which outputs (devices) will be set on a start time.
        /// </summary>
        public ObservableCollection<Output> Outputs
        {
            get { return outputs; }
            set { outputs = value; RaisePropertyChanged("Outputs"); }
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
        /// GroupID of this day. Can be null.
        /// </summary>
        public Guid? GroupID { set; get; }
        
        /// <summary>
        /// Defines the serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("StartTime", StartTime);
            info.AddValue("FadeInTime", FadeInTime);
            info.AddValue("GroupID", GroupID);
            info.AddValue("Outputs", Outputs);
        }
    }
}
