/*
 * Starts or stops the Windows service BoxService through ServiceController. It waits up to 30
 * seconds for the service to run, or 60 seconds for it to stop, and returns false on any
 * exception, including a timeout.
 */
using System;
using System.ServiceProcess;
namespace update
{
	internal class ServiceCont
	{
		private string m_ServiceName = "BoxService";
		public bool Start()
		{
			try
			{
				ServiceController sc = new ServiceController(this.m_ServiceName);
				System.TimeSpan timeout = System.TimeSpan.FromMilliseconds(30000.0);
				sc.Start();
				sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
				return true;
			}
			catch
			{
			}
			return false;
		}
		public bool Stop()
		{
			try
			{
				ServiceController sc = new ServiceController(this.m_ServiceName);
				System.TimeSpan timeout = System.TimeSpan.FromMilliseconds(60000.0);
				// A service that is already stopped or stopping is left alone and still reports
				// success.
				if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
				{
					sc.Stop();
					sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
	}
}
