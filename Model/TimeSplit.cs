/*
 * A named span of the year that starts on a month and day and holds a list of week schedules. A
 * new one is named Entire Year, starts on 1 January and contains one default WeekSplit. Its three
 * fields are saved and restored by name.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Model
{
    [Serializable()]
    public class TimeSplit : ObservableObject, ISerializable
    {
        private string name = "Entire Year";
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged(nameof(Name)); }
        }
        private ObservableCollection<WeekSplit> weekCollection = new ObservableCollection<WeekSplit>() { new WeekSplit() };

        public ObservableCollection<WeekSplit> WeekCollection
        {
            get { return weekCollection; }
            set { weekCollection = value; RaisePropertyChanged("WeekCollection"); }
        }

        private DateTime startDate = new DateTime(2016, 1, 1);
        public DateTime StartDate
        {
            get { return startDate; }
            // Keeps only the month and day by moving them into 2016, a leap year, so 29 February
            // is accepted; setting 15 March 2023 stores 15 March 2016.
            set { startDate = new DateTime(2016, value.Month, value.Day); RaisePropertyChanged(nameof(StartDate)); }
        }

        public TimeSplit()
        {

        }

        public TimeSplit(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "Name":
                        this.name = (string)entry.Value;
                        break;
                    case "StartDate":
                        // Written straight to the field, so a stored date keeps the year it was
                        // saved with.
                        this.startDate = (DateTime)entry.Value;
                        break;
                    case "WeekCollection":
                        this.weekCollection = (ObservableCollection<WeekSplit>)entry.Value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// No ID is written, because TimeSplit has none.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("StartDate", this.StartDate);
            info.AddValue("WeekCollection", this.WeekCollection);
        }
    }
}
