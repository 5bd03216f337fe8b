/*
 * Reads and writes string settings synchronously by blocking on the shared async connection's
 * tasks, one row per key.
 */
using Elsavan.Core.Contracts;
using Elsavan.Database.Models;

namespace Elsavan.Database
{
	/// <summary>
	/// String properties by key, kept in the Property table.
	/// </summary>
	public class PropertyManager : IPropertyManager
	{
		/// <summary>
		/// The first connection passed to Current is cached; later ones are ignored.
		/// </summary>
		private static IPropertyManager _current;
		private readonly IElsavanDatabaseConnection _connection;

		public static IPropertyManager Current(IElsavanDatabaseConnection connection)
		{
			if (_current == null)
			{
				_current = new PropertyManager(connection);
			}
			return _current;
		}

		public PropertyManager(IElsavanDatabaseConnection connection)
		{
			_connection = connection;
		}

		public void SetProperty(string key, string value)
		{
			// Setting an existing key overwrites its value; the call blocks until the write
			// finishes.
			_connection.Connection.InsertOrReplaceAsync(new Property { Key = key, Value = value }).GetAwaiter().GetResult();
		}

		public string GetProperty(string key)
		{
			// A key with no row gives null rather than throwing.
			return _connection.Connection.FindAsync<Property>(key).GetAwaiter().GetResult()?.Value;
		}
	}
}
