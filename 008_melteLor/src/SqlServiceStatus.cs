/*
 * Reports the state of a SQL Server instance's Windows service, MSSQL$<instance>, as a string.
 * When asked, it tries to start the service if it is stopped. checkSQLService is the entry point
 * and returns the result through its out parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using Calleria.Tools.Common;

namespace melteLor
{
	internal class SqlServiceStatus
	{
		private common pv_common;

		public SqlServiceStatus()
		{
			this.pv_common = new common();
		}

		public void checkSQLService(string instanceName, bool serviceFourceStart, out string serviceStatus)
		{
			SqlServiceStatus status = new SqlServiceStatus();
			string str = status.getSqlServiceStatus(instanceName, serviceFourceStart);
			serviceStatus = str;
		}

		/// <summary>
		/// Returns the status name, e.g. "Running" or "Stopped", or an empty string if the service
		/// cannot be queried. Errors are logged, not thrown.
		/// </summary>
		private string getSqlServiceStatus(string serviceName, bool serviceFourceStart)
		{
			Log log = new Log();
			string str = "";
			try
			{
				ServiceController serviceController = new ServiceController(string.Concat("MSSQL$", serviceName.Trim()));
				str = serviceController.Status.ToString();
				if (serviceController.Status.Equals(ServiceControllerStatus.Stopped))
				{
					try
					{
						// The start runs only when forcing is requested and the name holds none of
						// the listed shell characters, since the name is placed inside the CMD
						// command line.
						if (serviceFourceStart && serviceName.IndexOfAny(new char[] { '"', '&', '|', '<', '>', '^', '%' }) < 0)
						{
							log.WriteInformationLog("Starting the SQL service...");
							string str1 = "";
							this.pv_common.excuteRunProcessAsAdministrator("CMD.exe", string.Concat("/C NET START \"MSSQL$", serviceName.Trim(), "\""), out str1);
							// Reads the state the service reports once the start command has returned.
							serviceController.Refresh();
							log.WriteInformationLog(string.Concat("The SQL service is now ", serviceController.Status.ToString()));
							// A new controller supplies the status that is returned.
							serviceController = new ServiceController(string.Concat("MSSQL$", serviceName.Trim()));
							str = serviceController.Status.ToString();
						}
					}
					catch (Exception exception2)
					{
						log.WriteErrorLog(exception2);
					}
				}
			}
			catch (Exception exception3)
			{
				log.WriteErrorLog(exception3);
			}
			return str;
		}
	}
}
