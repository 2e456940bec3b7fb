using System;
using System.ServiceModel;
using System.Threading;

namespace ResourceLoadBalancer.WebServices
{
	/// <summary>
	/// Hosts ResourceLoadBalancerService outside IIS; its endpoint, binding and database come from
	/// App.config. Runs until the process is stopped.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			ServiceHost host = new ServiceHost(typeof(ResourceLoadBalancerService));
			host.Open();
			Console.WriteLine("ResourceLoadBalancerService listening on " + host.Description.Endpoints[0].Address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
