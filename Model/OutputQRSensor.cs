using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Model
{
    /// <summary>
    /// Contains a list of Sales Objects to apply
    /// </summary>
    [Serializable]
    public class OutputQRSensor : ObservableObject, Sensor, Output, ISerializable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ref"></param>
        public OutputQRSensor(Guid _ref)
        {
            deviceRef = _ref;
        }

        /// <summary>
        /// Constructor depending on Serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public OutputQRSensor(SerializationInfo info, StreamingContext ctxt)
        {
            // Unknown names are ignored. A missing "ID" keeps the fresh Guid from the initializer,
            // and a missing "DeviceRef" leaves Guid.Empty.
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
                    case "QRSalesObjects":
                        qrSalesObjects = (ObservableCollection<QRSalesObject>)entry.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Each new sensor gets its own Guid, and only deserialization restores a saved one.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private Guid deviceRef;
        private ObservableCollection<QRSalesObject> qrSalesObjects = new ObservableCollection<QRSalesObject>();

        /// <summary>
        /// Returns a Guid
        /// </summary>
        public Guid ID { get { return id; } }

        /// <summary>
        /// Returns the device reference.
        /// </summary>
        public Guid DeviceRef
        {
            get
            {
                return deviceRef;
            }
            set
            {
                // Unlike the other setters in these classes, this raises no PropertyChanged, so
                // bindings do not see a changed DeviceRef.
                deviceRef = value;
            }
        }

        /// <summary>
        /// List of Sales Objects.
        /// </summary>
        public ObservableCollection<QRSalesObject> QRSalesObjects
        {
            get { return qrSalesObjects; }
            set
            {
                // Replaces the whole collection, so subscribers to the old collection's events are
                // not carried over.
                qrSalesObjects = value;
                RaisePropertyChanged("QRSalesObjects");
            }
        }

        /// <summary>
        /// Defines the Serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", ID);
            info.AddValue("DeviceRef", DeviceRef);
            info.AddValue("QRSalesObjects", QRSalesObjects);
        }
    }
}
