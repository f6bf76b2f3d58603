/*
 * Reads settings by key from a SQLite key/value table named ItemTable. The value column is mapped
 * as a string on Android and as a byte array on other platforms. CreateDB opens the connection,
 * creates the table for the current platform and stores one shared instance, which GetDB returns.
 * GetDB throws until CreateDB has run. Dispose closes the connection and clears the shared
 * instance, so GetDB throws again until the next CreateDB.
 */
using Client.Core.DataLayer;
using Client.Core.ServiceAccessLayer;
using SQLite;
using System;
using System.Collections.Generic;

namespace Client.Core.Upgrade
{
	/// <summary>
	/// Both row classes map to the same table name. CreateDB creates only the one that matches the
	/// platform, so only that class may be used for reads.
	/// </summary>
	[Table("ItemTable")]
	public class ItemTableAndroid
	{
		[PrimaryKey]
		public string key { get; set; }
		public string value { get; set; }
	}

	[Table("ItemTable")]
	public class ItemTableiOS
	{
		[PrimaryKey]
		public string key { get; set; }
		public byte[] value { get; set; }
	}

	public sealed class LocalStorageDB : IDisposable
	{
		private SQLiteConnection db;
		private DeviceManager deviceManager;
		public DatabaseNotificationMethods Notifications { get; private set; }

		/// <summary>
		/// This constructor opens its own connection but creates no table and does not set the
		/// shared instance, so GetDB never returns an object built this way.
		/// </summary>
		public LocalStorageDB(string databasePath, DeviceManager deviceManager)
		{

			db = new SQLiteConnection(databasePath);

			Notifications = new DatabaseNotificationMethods(db);


			this.deviceManager = deviceManager;
		}

		/// <summary>
		/// Used only by CreateDB, which sets Notifications after construction.
		/// </summary>
		private LocalStorageDB(SQLiteConnection db, DeviceManager deviceManager)
		{
			this.db = db;
			this.deviceManager = deviceManager;
		}

		/// <summary>
		/// Null until CreateDB runs and again after Dispose is called on this instance.
		/// </summary>
		private static LocalStorageDB database;
		public static LocalStorageDB GetDB() //requires that init has already been called.
		{
			if (database != null)
			{
				return database;
			}
			else
			{
				throw new System.Exception("Database not initialized");
			}
		}

		/// <summary>
		/// If an instance already exists it is returned as is, and both arguments are ignored, even
		/// a different path or platform.
		/// </summary>
		public static LocalStorageDB CreateDB(string databasePath, DeviceManager deviceManager)
		{
			if (database == null)
			{
				// create the tables
				SQLiteConnection db = new SQLiteConnection(databasePath);

				List<Type> types;
				if (deviceManager.Platform == Platform.Android)
				{
					types = new List<Type> { typeof(ItemTableAndroid) };
				}
				else
				{
					types = new List<Type> { typeof(ItemTableiOS) };
				}

				foreach (var tableType in types)
				{
					// sqlite-net CreateTable leaves an existing table in place, so calling
					// CreateDB on an existing file keeps its rows.
					db.CreateTable(tableType);
				}

				database = new LocalStorageDB(db, deviceManager);
				database.Notifications = new DatabaseNotificationMethods(db);
			}

			return database;
		}

		/// <summary>
		/// Clears the shared instance when it is this one, so GetDB throws until CreateDB is called again.
		/// </summary>
		public void Dispose()
		{
			if (database == this)
			{
				database = null;
			}
			db.Close();
			db.Dispose();
			GC.Collect();
		}

		//setting  methods
		public object GetSettingByKey(string key)
		{
			Platform platform = deviceManager.Platform;
			// Serialises lookups that go through this connection.
			lock (this)
			{
				if (platform == Platform.Android)
				{
					// Find returns null when no row has the key, so the method returns null for a
					// missing setting. Callers get a string on Android and a byte array elsewhere
					// and must cast to match.
					var sqlResult = db.Find<ItemTableAndroid>(key);

					return sqlResult?.value;
				}
				else
				{
					var sqlResult = db.Find<ItemTableiOS>(key);

					return sqlResult?.value;
				}
			}
		}
	}
}
