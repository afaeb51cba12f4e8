/*
 * A service behavior for a service class. When the host builds its dispatchers, it applies a
 * ServiceThrottlingBehavior with these limits; only ApplyDispatchBehavior does any work.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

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
			// MaxConcurrentInstances reuses the session limit, so by default 256 sessions allow
			// 256 instances.
			IServiceBehavior throttling = new ServiceThrottlingBehavior
			{
				MaxConcurrentCalls = MaxConcurrentCalls,
				MaxConcurrentSessions = MaxConcurrentSessions,
				MaxConcurrentInstances = MaxConcurrentSessions
			};
			throttling.ApplyDispatchBehavior(a_description, a_host);
		}

		/// <summary>
		/// No binding parameters or validation are needed, so both remaining members are empty.
		/// </summary>
		public void AddBindingParameters(ServiceDescription a_description, ServiceHostBase a_host, Collection<ServiceEndpoint> a_endpoints, BindingParameterCollection a_parameters)
		{
		}

		public void Validate(ServiceDescription a_description, ServiceHostBase a_host)
		{
		}
	}
}
