using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Database
{
	public interface IDatabaseRepository<T>
	{
		Task<List<T>> GetItems();

		/// <summary>
		/// Inserts the item, or replaces the row with the same Id.
		/// </summary>
		Task Save(T item);

		Task DeleteItem(Guid id);

		Task DeleteAll();
	}
}
