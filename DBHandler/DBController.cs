/*
 * Keeps one shared SQL Server connection and mirrors in-memory device and sales lists into
 * database tables. Callers get the single instance through Instance, call Connect with a
 * connection string, and then call SyncSensors, SyncSales or GetChecked. Each of those three does
 * nothing unless the connection is open. They all take the same lock, so only one of them runs at
 * a time on the shared connection. Exceptions inside them are written to the error log and are not
 * passed to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Model;
using System.Collections.Generic;
using System.Linq;
using LogHandler;

namespace DBHandler
{
    public class DBController
    {
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock in Instance sees a fully
        /// constructed object.
        /// </summary>
        private static volatile DBController instance = null;
        /// <summary>
        /// Guards only the creation of the singleton, separately from the lock used for database
        /// work.
        /// </summary>
        private static object lockInstance = new object();
        /// <summary>
        /// Shared by SyncSensors, SyncSales and GetChecked so that their commands and readers on
        /// the one connection never overlap.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// The constructor sets this, so IsOpen and Disconnect work before Connect without a null
        /// reference. Connect replaces it with a configured connection.
        /// </summary>
        private SqlConnection dbConnection;

        #region Singleton
        /// <summary>
        /// Access Singleton instance
        /// </summary>
        public static DBController Instance
        {
            get
            {
                // The first check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating an instance.
                if (instance == null)
                {
                    lock (lockInstance)
                    {
                        if (instance == null)
                        {
                            instance = new DBController();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        private DBController()
        {
            
            // Has no connection string and starts in the Closed state, so IsOpen reports false
            // until Connect succeeds.
            dbConnection = new SqlConnection();
        }
        #endregion

        /// <summary>
        /// Connect to database
        /// </summary>
        /// <param name="cs">Connection string</param>
        /// <returns>IsOpen</returns>
        public bool Connect(string cs = null)
        {
            // A null or empty string leaves the current connection untouched, so calling Connect()
            // with no argument only reports the current state.
            if (!string.IsNullOrEmpty(cs))
            {
                try
                {
                    // The previous connection is released before it is replaced by one built from
                    // the new string.
                    dbConnection.Dispose();
                    dbConnection = new SqlConnection(cs);
                    // If Open throws, the exception is discarded and the new connection stays
                    // closed. The caller learns of the failure only through the false return
                    // value.
                    dbConnection.Open();
                }
                catch (Exception e)
                {

                }
            }

            return IsOpen;
        }

        /// <summary>
        /// Disconnect from database
        /// </summary>
        /// <returns>IsOpen</returns>
        public bool Disconnect()
        {
            // Returns false after a successful close.
            dbConnection.Close();
            return IsOpen;
        }

        /// <summary>
        /// Opened Status
        /// </summary>
        public bool IsOpen
        {
            // Only the Open state counts. Connecting, Broken and Closed all report false.
            get => dbConnection.State == ConnectionState.Open;
        }

        /// <summary>
        /// Synchronize Sensors between app and database
        /// </summary>
        /// <param name="devices">List of devices</param>
        public void SyncSensors(List<Device> devices)
        {
            lock (locker)
            {
                if (IsOpen)
                {
                    try
                    {
                        // Only column 0 is read, with GetGuid, so the first column of QRSensors
                        // must be the uniqueidentifier Id that is compared with device IDs.
                        var command = new SqlCommand("Select * FROM QRSensors", dbConnection);
                        SqlDataReader dataReader = command.ExecuteReader();

                        List<Guid> dbSensors = new List<Guid>();

                        // The reader is closed before rethrowing, because an open reader would
                        // block the later commands on this connection.
                        try
                        {
                            while (dataReader.Read())
                            {
                                Guid id = dataReader.GetGuid(0);
                                // Rows with an empty Id are left out of the list, so this method
                                // never deletes or matches them.
                                if (id != Guid.Empty)
                                {
                                    dbSensors.Add(id);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            dataReader.Close();
                            throw;
                        }

                        // The reader must be closed here, before the DELETE and INSERT commands
                        // reuse the same connection.
                        dataReader.Close();

                        // Deletes database rows whose Id matches no device. Example: database
                        // {A,B} and devices {B,C} delete A here and insert C below.
                        foreach (Guid gId in dbSensors.Where(s => devices.Count(d => d.ID.Equals(s)) == 0))
                        {
                            command = new SqlCommand("DELETE FROM QRSensors WHERE Id=@Id", dbConnection);
                            command.Parameters.AddWithValue("@Id", gId);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                        // Devices missing from the database are inserted with a fresh random
                        // Parameters value. A device ID that appears twice in the list produces
                        // two inserts.
                        foreach (var device in devices.Where(d => dbSensors.Count(s => s.Equals(d.ID)) == 0))
                        {
                            command = new SqlCommand("INSERT INTO QRSensors(Id,Parameters) VALUES(@Id,@Parameters)",
                                dbConnection);
                            command.Parameters.AddWithValue("@Id", device.ID);
                            command.Parameters.AddWithValue("@Parameters", Guid.NewGuid());
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                        // Afterwards, any row whose Parameters equals Guid.Empty gets a new
                        // server-generated NEWID(), so no row keeps that value after a sync.
                        command =
                            new SqlCommand(
                                "UPDATE QRSensors SET Parameters = NEWID() WHERE Parameters = @EmptyParameters",
                                dbConnection);
                        command.Parameters.AddWithValue("@EmptyParameters", Guid.Empty);
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // The steps do not share a transaction, so deletes and inserts made before
                        // the failure stay applied.
                        ErrorLog.Instance.Log("DBController SyncSensors: " + e);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronize Sales Objects in app and database
        /// </summary>
        /// <param name="sensorId">Sensor reference</param>
        /// <param name="sales">List of sales objects</param>
        public void SyncSales(Guid sensorId, List<QRSalesObject> sales)
        {
            lock (locker)
            {
                if (IsOpen)
                {
                    try
                    {
                        // Only the sales rows of this sensor are loaded, so the deletions below
                        // never touch other sensors' sales.
                        var command = new SqlCommand("Select * FROM SalesObjects WHERE SensorRef = @SensorRef", dbConnection);
                        command.Parameters.AddWithValue("@SensorRef", sensorId);

                        SqlDataReader dataReader = command.ExecuteReader();

                        List<Guid> dbSales = new List<Guid>();

                        try
                        {
                            while (dataReader.Read())
                            {
                                Guid id = dataReader.GetGuid(0);
                                if (id != Guid.Empty)
                                {
                                    dbSales.Add(id);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            dataReader.Close();
                            throw;
                        }

                        dataReader.Close();

                        // Removes SalesObjects rows for this sensor whose Id is absent from the
                        // given list.
                        foreach (Guid gId in dbSales.Where(s => sales.Count(d => d.ID.Equals(s)) == 0))
                        {
                            command = new SqlCommand("DELETE FROM SalesObjects WHERE Id=@Id", dbConnection);
                            command.Parameters.AddWithValue("@Id", gId);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                        // Each new sale gets three rows keyed by its ID: the object row, a
                        // SalesHeadline row and a SalesText row. They are written in that order.
                        foreach (var sale in sales.Where(d => dbSales.Count(s => s.Equals(d.ID)) == 0))
                        {
                            command = new SqlCommand("INSERT INTO SalesObjects(Id,SensorRef) VALUES(@Id,@SensorRef)",
                                dbConnection);
                            command.Parameters.AddWithValue("@Id", sale.ID);
                            command.Parameters.AddWithValue("@SensorRef", sensorId);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                            command = new SqlCommand("INSERT INTO SalesHeadline(SalesRef,Headline) VALUES(@SalesRef,@Headline)",
                                dbConnection);
                            command.Parameters.AddWithValue("@SalesRef", sale.ID);
                            command.Parameters.AddWithValue("@Headline", sale.Headline);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                            command = new SqlCommand("INSERT INTO SalesText(SalesRef,Text) VALUES(@SalesRef,@Text)",
                                dbConnection);
                            command.Parameters.AddWithValue("@SalesRef", sale.ID);
                            command.Parameters.AddWithValue("@Text", sale.Text);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();
                        }

                        // Sales already present have their headline and text overwritten. If a
                        // SalesHeadline or SalesText row is missing, its UPDATE matches zero rows
                        // and nothing is inserted.
                        foreach (var sale in sales.Where(d => dbSales.Count(s => s.Equals(d.ID)) > 0))
                        {
                            command = new SqlCommand("UPDATE SalesHeadline SET Headline = @Headline WHERE SalesRef = @SalesRef",
                                dbConnection);
                            command.Parameters.AddWithValue("@SalesRef", sale.ID);
                            command.Parameters.AddWithValue("@Headline", sale.Headline);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                            command = new SqlCommand("UPDATE SalesText SET Text = @Text WHERE SalesRef = @SalesRef",
                                dbConnection);
                            command.Parameters.AddWithValue("@SalesRef", sale.ID);
                            command.Parameters.AddWithValue("@Text", sale.Text);
                            command.CommandType = CommandType.Text;
                            command.ExecuteNonQuery();

                        }
                    }
                    catch (Exception e)
                    {
                        // Earlier statements in this call are not undone. For example, a failure
                        // on a SalesText insert leaves the SalesObjects and SalesHeadline rows in
                        // place.
                        ErrorLog.Instance.Log("DBController SyncSales: " + e);
                    }
                }
            }
        }

        /// <summary>
        /// Get list of checked sales
        /// </summary>
        /// <param name="sensorId">Sensor reference</param>
        /// <returns>list of checked</returns>
        public List<Guid> GetChecked(Guid sensorId)
        {
            // Created before the lock, so an empty list is returned when the connection is closed.
            List<Guid> result = new List<Guid>();

            lock (locker)
            {
                if (IsOpen)
                {
                    try
                    {
                        // One statement clears the IsChecked flags and returns the Ids it changed.
                        // Each check is therefore reported once: a second call returns only sales
                        // checked again since the first.
                        var command = new SqlCommand("UPDATE SalesObjects SET IsChecked = 0 OUTPUT INSERTED.Id WHERE SensorRef = @SensorRef AND IsChecked = 1", dbConnection);
                        command.Parameters.AddWithValue("@SensorRef", sensorId);

                        SqlDataReader dataReader = command.ExecuteReader();

                        try
                        {
                            while (dataReader.Read())
                            {
                                Guid id = dataReader.GetGuid(0);
                                if (id != Guid.Empty)
                                {
                                    result.Add(id);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Closing before rethrowing keeps the shared connection usable for the
                            // next caller.
                            dataReader.Close();
                            throw;
                        }

                        dataReader.Close();
                    }
                    catch (Exception e)
                    {
                        // Ids read before the failure stay in the result and are still returned.
                        ErrorLog.Instance.Log("DBController GetChecked: " + e);
                    }
                }
            }

            // Holds the Ids of this sensor's sales that were flagged since the previous call. It
            // is empty if none were flagged or the connection is closed.
            return result;
        }
    }
}
