/*
 * Another table whose rows carry only a Guid primary key.
 */
using System;
using SQLite;

namespace Elsavan.Database.Models
{
	public class VesselAuthentication
	{
		[PrimaryKey]
		public Guid Id { get; set; }
	}
}
