/*
 * Area is an observable model of a named area, holding a path geometry and the device positions
 * placed on it. The property setters store a value and then raise a change notification, so bound
 * views update. For serialization, GetObjectData writes the ID, Name and DevicePosition entries.
 * It also writes the geometry as XAML bytes under AreaPoints. The serialization constructor reads
 * these entries back by name.
 */
using GalaSoft.MvvmLight;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using System.Windows.Markup;

namespace Model
{
    /// <summary>
    /// Describes a Model Area 
    /// </summary>
    [Serializable]
    public class Area : ObservableObject, ISerializable
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public Area()
        { }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public Area(SerializationInfo info, StreamingContext ctxt)
        {
            // Entries are matched by name as they come, so any key that is absent leaves the
            // field-initializer default in place: a new Guid, "New Area", an empty collection or
            // an empty geometry.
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
                    // Both key names fill the same collection, but GetObjectData writes only
                    // "DevicePosition".
                    case "TimeCollection":
                    case "DevicePosition":
                        devPosition = (ObservableCollection<DevicePosition>)entry.Value;
                        break;
                    case "AreaPoints":
                        byte[] buffer = (byte[])entry.Value;
                        // The geometry is rebuilt by parsing the XAML text that GetObjectData
                        // encoded as ASCII bytes.
                        data = (PathGeometry)XamlReader.Load(new MemoryStream(buffer));
                        break;
                }
            }
        }

        /// <summary>
        /// This runs on every construction, so an area keeps its identity only when a serialized
        /// "ID" entry overwrites it.
        /// </summary>
        private Guid id = Guid.NewGuid();

        private string name = "New Area";

        private ObservableCollection<DevicePosition> devPosition = new ObservableCollection<DevicePosition>();

        private PathGeometry data = new PathGeometry();

        /// <summary>
        /// Returns this Guid. A Device can only referenced once!
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Name that describes this Area.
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
        /// Collection of the devices and their position
        /// </summary>
        public ObservableCollection<DevicePosition> DevPosition
        {
            get { return devPosition; }
            set
            {
                // Replacing the whole collection raises DevPosition, while adding or removing
                // items is reported by the ObservableCollection itself.
                devPosition = value;
                RaisePropertyChanged("DevPosition");
            }
        }

        /// <summary>
        /// Path that describes this area.
        /// </summary>
        public PathGeometry Data
        {
            get { return data; }
            set
            {
                data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Sets up Serialization rules.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("DevicePosition", DevPosition);

            // The PathGeometry is stored as XAML markup text, then as bytes, so the constructor
            // can load it back with XamlReader.
            string clip = XamlWriter.Save(data);
            byte[] clipBytes = System.Text.Encoding.ASCII.GetBytes(clip);
            info.AddValue("AreaPoints", clipBytes);
        }
    }
}
