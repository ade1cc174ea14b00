/*
 * Plain property holder linking a CodigoProduto string to a ClusterId string, with its own ID
 * Guid.
 */
using System;
using System.Data.SqlClient;

namespace jalriren.entities
{
	public class SyncMotorClusterItem
	{
		public Guid ID
		{
			get;
			set;
		}

		public string ClusterId
		{
			get;
			set;
		}

		public string CodigoProduto
		{
			get;
			set;
		}
	}
}
