/*
 * Start trims the connection settings, copies them onto the manager for the HTTP context and
 * creates its configuration only when the connection reports itself valid. CheckConfig reports
 * whether the configuration check finishes without throwing.
 */
using System;
using jalriren.entities;
using jalriren.data;

namespace jalriren.biz
{
	public static class Session
	{
		public static void Start(System.Web.HttpContext context, bool bancoNativo, string workstationid, string datasource, string initialcatalog, string uid, string pwd)
		{
			var manager = Interface.CreateManager(context);

		    manager.DataConnection.WorkStationId = workstationid?.Trim();
			manager.DataConnection.DataSource = datasource?.Trim();
			manager.DataConnection.InitialCatalog = initialcatalog?.Trim();
			manager.DataConnection.UserId = uid?.Trim();
			manager.DataConnection.UserPassword = pwd?.Trim();

            if (manager.DataConnection.IsValid())
                manager.CreateConfig();
        }

	    public static bool CheckConfig(System.Web.HttpContext context)
	    {
	        try
	        {
                var manager = Interface.CreateManager(context);

                manager.Config.CheckConfig();

                return true;
            }
	        catch
	        {
	            return false;
	        }
	    }
	}
}
