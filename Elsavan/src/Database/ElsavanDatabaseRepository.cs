/*
 * Gives typed read, save and delete over one sqlite-net table; each method returns the shared
 * connection's task unawaited, so the caller awaits it and sees its failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Database
{
	/// <summary>
	/// One table of the local database, over the shared connection.
	/// </summary>
	public class ElsavanDatabaseRepository<T> : IDatabaseRepository<T> where T : new()
	{
		/// <summary>
		/// Static per closed generic type, so each T caches its own repository.
		/// </summary>
		private static IDatabaseRepository<T> _current;
		private readonly IElsavanDatabaseConnection _connection;

		/// <summary>
		/// The connection from the first call is kept; later arguments are ignored.
		/// </summary>
		public static IDatabaseRepository<T> Current(IElsavanDatabaseConnection connection)
		{
			if (_current == null)
			{
				_current = new ElsavanDatabaseRepository<T>(connection);
			}
			return _current;
		}

		public ElsavanDatabaseRepository(IElsavanDatabaseConnection connection)
		{
			_connection = connection;
		}

		public Task<List<T>> GetItems()
		{
			return _connection.Connection.Table<T>().ToListAsync();
		}

		/// <summary>
		/// Insert-or-replace by primary key: saving an item whose Id already exists overwrites that
		/// row.
		/// </summary>
		public Task Save(T item)
		{
			return _connection.Connection.InsertOrReplaceAsync(item);
		}

		public Task DeleteItem(Guid id)
		{
			return _connection.Connection.DeleteAsync<T>(id);
		}

		public Task DeleteAll()
		{
			return _connection.Connection.DeleteAllAsync<T>();
		}
	}
}
