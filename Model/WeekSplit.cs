/*
 * A named weekly schedule with an identity kept across saves, seven day flags and a list of day
 * splits. A new one is named Entire Week, has all seven flags set and holds one default DaySplit.
 * Shop.InitData walks its DayCollection, and its fields are saved and restored by name.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Model
{
    [Serializable()]
    public class WeekSplit : ObservableObject, ISerializable
    {
        /// <summary>
        /// Overwritten by the stored ID during deserialisation; otherwise each new WeekSplit gets a
        /// fresh one.
        /// </summary>
        private Guid id = Guid.NewGuid();
        public Guid ID
        {
            get { return id; }
        }

        private string name = "Entire Week";
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        /// <summary>
        /// Seven flags, one per weekday, all true by default; nothing here checks the count when a
        /// new collection is assigned.
        /// </summary>
        private ObservableCollection<bool> weekDays = new ObservableCollection<bool>() { true, true, true, true, true, true, true };
        public ObservableCollection<bool> WeekDays
        {
            get { return weekDays; }
            set
            {
                weekDays = value;
                RaisePropertyChanged(nameof(WeekDays));
            }
        }

        private ObservableCollection<DaySplit> dayCollection = new ObservableCollection<DaySplit>() { new DaySplit() };
        public ObservableCollection<DaySplit> DayCollection
        {
            get { return dayCollection; }
            set { dayCollection = value; RaisePropertyChanged(nameof(DayCollection)); }
        }

        public WeekSplit()
        {

        }

        /// <summary>
        /// Entries absent from the stored data leave the initialiser defaults, because those run
        /// before this body; unknown names are ignored.
        /// </summary>
        public WeekSplit(SerializationInfo info, StreamingContext ctxt)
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
                    case "Name":
                        this.name = (string)entry.Value;
                        break;
                    case "WeekDays":
                        this.weekDays = (ObservableCollection<bool>)entry.Value;
                        break;
                    case "DayCollection":
                        this.dayCollection = (ObservableCollection<DaySplit>)entry.Value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the four names matched by the deserialising constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", this.ID);
            info.AddValue("Name", this.Name);
            info.AddValue("WeekDays", this.WeekDays);
            info.AddValue("DayCollection", this.DayCollection);
        }
    }
}
