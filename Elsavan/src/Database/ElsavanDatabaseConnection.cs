/*
 * Opens one SQLite connection to Elsavan.db3 and creates six model tables on it. The file sits in
 * a "database" folder, which is created if absent. On iOS that folder is under Library, beside the
 * Documents folder; elsewhere it is under the documents folder. Current lazily builds one shared
 * instance. Connection hands out the connection only after table creation has finished.
 */
using System;
using System.Threading.Tasks;
using Elsavan.Database.Models;
using Xamarin.Forms;
using SQLite;

namespace Elsavan.Database
{
	public class ElsavanDatabaseConnection : IElsavanDatabaseConnection
	{
		/// <summary>
		/// Set on the first call to Current; every later call returns this same instance.
		/// </summary>
		private static IElsavanDatabaseConnection _elsavanDatabaseConnection = null;
		private SQLiteAsyncConnection _database;

		public static IElsavanDatabaseConnection Current()
		{
			if (_elsavanDatabaseConnection == null)
			{
				_elsavanDatabaseConnection = new ElsavanDatabaseConnection();
			}
			return _elsavanDatabaseConnection;
		}

		/// <summary>
		/// Table creation starts in the constructor; Connection waits for it, so no use of the
		/// connection runs before the tables exist.
		/// </summary>
		private Task Initialization { get; set; }

		public ElsavanDatabaseConnection()
		{
			var sqlite_filename = "Elsavan.db3";
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			string library = String.Empty;
			string database = "/database";
			
			string databasePath = String.Empty;

			// For example, on Android the path becomes the documents folder + "/database" +
			// "/Elsavan.db3".
			if (Device.RuntimePlatform == Device.iOS)
			{
				library = System.IO.Path.Combine(dir, "..", "Library");

				if (!System.IO.Directory.Exists(library + database))
				{
					System.IO.Directory.CreateDirectory(library + database);
				}
				databasePath = System.IO.Path.Combine(library + database, sqlite_filename);
			}
			else
			{
				if (!System.IO.Directory.Exists(dir + database))
				{
					System.IO.Directory.CreateDirectory(dir + database);
				}

				databasePath = System.IO.Path.Combine(dir + database, sqlite_filename);
			}

			// In sqlite-net the true argument stores DateTime values as ticks.
			_database = new SQLiteAsyncConnection(databasePath, true);
			// Runs after _database is assigned, because InitializationAsync uses it.
			Initialization = InitializationAsync();
		}

		private async Task InitializationAsync()
		{
			await _database.CreateTablesAsync(CreateFlags.None,
				typeof(ModuleProfile),
				typeof(WiFiNetwork),
				typeof(DealerRegistration),
				typeof(VesselAuthentication),
				typeof(CalistoDevice),
				typeof(Property)).ConfigureAwait(false);
		}

		public SQLiteAsyncConnection Connection
		{
			// Blocks the caller until the tables exist. ConfigureAwait(false) in
			// InitializationAsync means that task does not need the blocked thread's context to
			// finish. If table creation failed, GetResult rethrows the error on every access.
			get { Initialization.GetAwaiter().GetResult(); return _database; }
		}
	}
}
