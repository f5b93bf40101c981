using System;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using System.Runtime.Serialization;

namespace Model
{
    /// <summary>
    /// Every device can be attended to a group.
    /// </summary>
    [Serializable]
    public class DeviceGroup : ObservableObject, ISerializable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceGroup() { }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public DeviceGroup(SerializationInfo info, StreamingContext ctxt)
        {
            // Field initializers run before this loop. A missing entry therefore keeps a fresh
            // Guid, "New Group" or an empty collection, and unknown names are ignored.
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
                    case "Devices":
                        devices = (ObservableCollection<Guid>)entry.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Each constructed group gets a new Guid. Because ID has no setter, only deserialization
        /// restores a saved one.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private string name = "New Group";
        private ObservableCollection<Guid> devices = new ObservableCollection<Guid>();

        /// <summary>
        /// Returns the group's GUID
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Used to specify the groups name.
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
        /// This collection contains all attended device GUID's
        /// </summary>
        public ObservableCollection<Guid> Devices
        {
            get { return devices; }
            set
            {
                // Replaces the whole collection, so handlers attached to the old collection's
                // events stay on the old one. Duplicate Guids are not rejected.
                devices = value;
                RaisePropertyChanged("Devices");
            }
        }

        /// <summary>
        /// Defines the serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("Devices", Devices);
        }
    }
}
