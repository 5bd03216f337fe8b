/*
 * Exposes the one sqlite-net async connection the repositories and property manager query.
 */
using SQLite;

namespace Elsavan.Database
{
	public interface IElsavanDatabaseConnection
	{
		SQLiteAsyncConnection Connection { get; }
	}
}
