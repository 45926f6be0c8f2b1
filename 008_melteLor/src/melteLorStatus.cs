/*
 * Checks a named Windows service on a given machine and starts it when it is stopped, writing a
 * local log entry.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using Calleria.Tools.Common;

namespace melteLor
{
	public class melteLorStatus
	{
		public melteLorStatus()
		{
		}

		/// <summary>
		/// "localhost", "local", "." or blank, case-insensitive after trimming, mean this machine.
		/// An input that checkValidIPAddress accepts is turned into a host name by DNS before
		/// ServiceController connects. Every error is swallowed, so the result is always true, even
		/// when nothing was started.
		/// </summary>
		public bool check(string serviceName, string serverIPName)
		{
			try
			{
				IPAddress _IPAddress = null;
				if (serverIPName.Trim().ToLower().Equals("localhost"))
				{
					serverIPName = Environment.MachineName;
				}
				else if (serverIPName.Trim().ToLower().Equals("local"))
				{
					serverIPName = Environment.MachineName;
				}
				else if (serverIPName.Trim().ToLower().Equals("."))
				{
					serverIPName = Environment.MachineName;
				}
				else if (serverIPName.Trim().ToLower().Equals(""))
				{
					serverIPName = Environment.MachineName;
				}
				try
				{
					_IPAddress = (new common()).checkValidIPAddress(serverIPName);
				}
				catch
				{
				}
				string str = null;
				if (_IPAddress == null)
				{
					str = serverIPName;
				}
				else
				{
					str = Dns.GetHostEntry(_IPAddress.ToString()).HostName.ToString();
				}
				ServiceController serviceController = new ServiceController(serviceName, str);
				if (serviceController.Status == ServiceControllerStatus.Stopped)
				{
					serviceController.Start();
					object[] objArray = new object[] { "Server System ", str, " Service Started" };
					(new Log()).WriteLoglocal(string.Concat(objArray));
				}
			}
			catch
			{
			}
			return true;
		}
	}
}
