using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CALBEREL.Atlas.Connection
{
	/// <summary>
	/// Raises the service throttle, so that parallel calls of one session are not queued.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ATWcfServiceThrottlingAttribute : Attribute, IServiceBehavior
	{
		public int MaxConcurrentCalls { get; set; } = 256;
		public int MaxConcurrentSessions { get; set; } = 256;

		public void ApplyDispatchBehavior(ServiceDescription a_description, ServiceHostBase a_host)
		{
			foreach (ChannelDispatcher dispatcher in a_host.ChannelDispatchers)
			{
				dispatcher.ServiceThrottle.MaxConcurrentCalls = MaxConcurrentCalls;
				dispatcher.ServiceThrottle.MaxConcurrentSessions = MaxConcurrentSessions;
				dispatcher.ServiceThrottle.MaxConcurrentInstances = MaxConcurrentSessions;
			}
		}

		public void AddBindingParameters(ServiceDescription a_description, ServiceHostBase a_host, Collection<ServiceEndpoint> a_endpoints, BindingParameterCollection a_parameters)
		{
		}

		public void Validate(ServiceDescription a_description, ServiceHostBase a_host)
		{
		}
	}
}
