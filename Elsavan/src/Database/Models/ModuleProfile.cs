/*
 * A named profile row that copies a device's Id, name and address next to its own Guid key.
 */
using System;
using SQLite;

namespace Elsavan.Database.Models
{
	public class ModuleProfile
	{
		[PrimaryKey]
		public Guid Id { get; set; }

		public string ProfileName { get; set; }

		public Guid CalistoDeviceId { get; set; }

		public string CalistoDeviceName { get; set; }

		public string CalistoDeviceAddress { get; set; }
	}
}
