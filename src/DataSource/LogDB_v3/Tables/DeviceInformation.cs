using System;
using RALDARA;
using RALDARA.Types;
using RALDARA.Types.Database;

namespace LogUtils.DataSource.LogDB_v3.Tables
{
	/// <summary>
	/// Rows of the DeviceInformation table, keyed by serial number. Rows accumulate over queries
	/// until Clear is called.
	/// </summary>
	internal class DeviceInformation
	{
		//
		// Member Variables
		//
		protected DatabaseWrapper _database;
		protected SortedListDup<string, Record> _records;
		
        //
		// Properties
		//
		public SortedListDup<string, Record> Records
		{
			get { return _records; }
		}

		//
		// Methods
		//
		public void Clear()
		{
			_records.Clear();
		}
		
		// Queries
		public int QueryTable()
		{
			// Construct query for table
			DataResults data_results = _database.Query(
				"DeviceInformation", "*", "");

			// Parse results if existing
			if (data_results!=null)
			{
				System.Data.DataRowCollection results = data_results.Rows;
				for( int i = 0; i<results.Count; i++)
				{
					Record r = new Record(results[i]);
					// Keyed by the HardwareID column, not by Address.
					_records.Add(r.SerialNumber, r);
				}
				data_results.Dispose();
			}

			// Return nbr of records
			return _records.Count;
		}
		
		// Constructors
		public DeviceInformation(DatabaseWrapper wrapper)
		{
			_database = wrapper;
			_records = new SortedListDup<string, Record>();
		}
		
		//  Records 
		public class Record
		{
			// Record Definition

			//-------------------------------------------------
			// Nexus 1200/1500, Shark 200s
            //------------------------------------------------
			// 1 LogDateTimeStamp, Time when the log was inserted into the database (format: YY-MM-DD HH:MM:SS)
			// 2 Address
			// 3 DeviceTypeID, Typically from meter record - 0 unknown, 3 Nexus1200, 4 Shark200, 5 Nexus 1500
			// 4 TimeZone
			// 5 HardwareTypeName
			// 6 HardwareRevision
			// 7 SoftwareRevision
			// 8 HardwareID, Typically from meter record - Serialnumber
			// 9 HardwareName, Typically from meter record - Meter Designation
			// 10 DeviceType, Typically from meter record - ex. LAST, etc
			// 11 LastIndex
			// 12 BaseFileName
			// 13 ProtocolVersion
			// 14 SequenceNumber
			// 15 TimeBase, Typically from prefs - 1 to 60
			// 16 SchemaRevision, Typically from prefs - send as 6
			// 17 OffsetUTC, Hours (+/-)
			// 18 OffsetDST, Seconds (+/-)
			// 19 LongTimeBase, Avg Period in seconds
			// 20 LastLogDateTime, Time of the first record in the log (LastIndex)
			// 21 VSwitch, Indicates when voltage switch set to 400VLN (0=NoSw,1=On, 2=Off)

			public DEVICE_TYPE_ID DeviceTypeID;
			public string DeviceType;
			public int Address;
			public string SerialNumber;
			public string MeterDesignation;
			public string TimeZone;
			public string HardwareTypeName;
			public int VSwitch; // not on all meters
			
			// Constructors
			public Record(System.Data.DataRow row)
			{
				// Unboxing to the enum needs an Int32 column. Codes outside the enum are kept as
				// plain numbers without error.
				this.DeviceTypeID = (DEVICE_TYPE_ID)row["DeviceTypeID"];
				this.DeviceType = (string)row["DeviceType"];
				this.Address = (int)row["Address"];
				this.SerialNumber = (string)row["HardwareID"];
				this.MeterDesignation = (string)row["HardwareName"];		
				this.TimeZone = (string)row["TimeZone"];	
				this.HardwareTypeName = (string)row["HardwareTypeName"];	
                // If VSwitch is missing or holds another type, any exception is swallowed and
                // VSwitch stays 0.
                try
                {
                    this.VSwitch = (int)row["VSwitch"];	
                }
                catch (Exception)
                {

                }
			}
		}

        /// <summary>
        /// Values are the DeviceTypeID codes stored in the table, so they must keep these numbers
        /// whatever their order.
        /// </summary>
        public enum DEVICE_TYPE_ID
        {
            UNKNOWN = 0,
            NEXUS_1200 = 3,
            NEXUS_1500 = 5, 
            SHARK_200 = 4,
        }
	}
}
