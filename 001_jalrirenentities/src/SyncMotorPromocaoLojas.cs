/*
 * Plain property holder linking a Filial string to a MotorPromocaoID Guid, with its own ID Guid.
 */
using System;
using System.Data.SqlClient;

namespace jalriren.entities
{
	public class SyncMotorPromocaoLojas
	{
		public Guid ID
		{
			get;
			set;
		}

		public Guid MotorPromocaoID
		{
			get;
			set;
		}

		public string Filial
		{
			get;
			set;
		}
	}
}
