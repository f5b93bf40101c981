using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Model
{
    /// <summary>
    /// Contains all Information that is necessary to display Advertising
    /// </summary>
    [Serializable]
    public class QRSalesObject : ObservableObject, ISerializable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QRSalesObject() { }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public QRSalesObject(SerializationInfo info, StreamingContext ctxt)
        {
            // Entries are matched by name, so the write order in GetObjectData does not matter.
            // Unknown names are ignored, and missing ones keep the field defaults.
            foreach (SerializationEntry entry in info)
            {
                switch (entry.Name)
                {
                    case "ID":
                        id = (Guid)entry.Value;
                        break;
                    case "OutputsToApply":
                        outputsToApply = (ObservableCollection<OutputLight>)entry.Value;
                        break;
                    case "Headline":
                        headline = (string)entry.Value;
                        break;
                    case "Text":
                        text = (string)entry.Value;
                        break;
                    case "StayTime":
                        // The stored value must be a boxed double. A value written as another
                        // numeric type, such as int, would throw on this unboxing cast.
                        stayTime = (double)entry.Value;
                        break;
                    case "FadeTime":
                        fadeTime = (double)entry.Value;
                        break;
                }
            }
        }

        private Guid id = Guid.NewGuid();
        private string headline = string.Empty;
        private string text = string.Empty;
        /// <summary>
        /// By default the object stays active for 30 seconds, with a fade time of 2.
        /// </summary>
        private double stayTime = 30;
        private double fadeTime = 2;
        private ObservableCollection<OutputLight> outputsToApply = new ObservableCollection<OutputLight>();

        /// <summary>
        /// Returns GUID
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Headline of this obj
        /// </summary>
        public string Headline
        {
            get { return headline; }
            set
            {
                headline = value;
                RaisePropertyChanged("Headline");
            }
        }

        /// <summary>
        /// Description of this obj
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// True indicates that the object is still active
        /// </summary>
        public bool Activated { set; get; }

        /// <summary>
        /// StartTime of Sales Info, activation time
        /// </summary>
        public DateTime StartTime { set; get; }

        /// <summary>
        /// Forced End Time of Sales Info, if no fading is wanted
        /// </summary>
        public DateTime? ForcedStopTime { set; get; }

        /// <summary>
        /// Fading in time
        /// </summary>
        public TimeSpan FadeInTimeLeft { set; get; }

        /// <summary>
        /// Fading Out time
        /// </summary>
        public TimeSpan FadeOutTimeLeft { set; get; }

        /// <summary>
        /// Specifies the time that this objects stay active, before it fades out. Unit is seconds
        /// </summary>
        public double StayTime
        {
            get { return stayTime; }
            set
            {
                // There is no range check, so zero or negative values are stored as given.
                stayTime = value;
                RaisePropertyChanged("StayTime");
            }
        }

        /// <summary>
        /// Time for Fading this object in and out
        /// </summary>
        public double FadeTime
        {
            get { return fadeTime; }
            set
            {
                fadeTime = value;
                RaisePropertyChanged("FadeTime");
            }
        }

        /// <summary>
        /// Outputs that should be addressed while this Sales Object is still active.. This parameter is not mandatory!
        /// </summary>
        public ObservableCollection<OutputLight> OutputsToApply
        {
            get { return outputsToApply; }
            set
            {
                // Replaces the whole collection reference, so subscribers to the old collection's
                // events are not moved across.
                outputsToApply = value;
                RaisePropertyChanged("OutputsToApply");
            }
        }

        /// <summary>
        /// Defines the Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // Only ID, the outputs, the two times and the two texts are written. Activated,
            // StartTime, ForcedStopTime and the two fade-left spans are not, so after loading they
            // are false, default DateTime, null and TimeSpan.Zero.
            info.AddValue("ID", ID);
            info.AddValue("OutputsToApply", OutputsToApply);
            info.AddValue("StayTime", StayTime);
            info.AddValue("FadeTime", FadeTime);
            info.AddValue("Headline", Headline);
            info.AddValue("Text", Text);
        }
    }
}
