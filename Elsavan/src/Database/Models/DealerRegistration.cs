/*
 * A table row that holds nothing but its Guid primary key.
 */
using System;
using SQLite;

namespace Elsavan.Database.Models
{
	public class DealerRegistration
	{
		[PrimaryKey]
		public Guid Id { get; set; }
	}
}
