/*
 * A stored device row keyed by a Guid; saving again with the same Id replaces the row.
 */
using System;
using SQLite;

namespace Elsavan.Database.Models
{
	public class CalistoDevice
	{
		[PrimaryKey]
		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The module's advertised Bluetooth name.
		/// </summary>
		public string SerialNumber { get; set; }

		public string Address { get; set; }

		public int SignalStrength { get; set; }

		public int ConnectedWiFiIndex { get; set; }
	}
}
