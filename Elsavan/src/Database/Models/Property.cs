/*
 * A key–value row whose string Key is the primary key, so one row per key.
 */
using SQLite;

namespace Elsavan.Database.Models
{
	public class Property
	{
		[PrimaryKey]
		public string Key { get; set; }

		public string Value { get; set; }
	}
}
