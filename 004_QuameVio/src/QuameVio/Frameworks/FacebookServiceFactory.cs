/*
 * Hands the service loader an initialized Facebook service for the IFacebookService type,
 * substituting a new BaseFacebookService for any assigned instance that isn't one.
 */
using System;
using UnityEngine;
using QuameVio.ServerService;

namespace QuameVio.Frameworks
{
    public class FacebookServiceFactory : MonoBehaviour, IServiceFactory<IService>
	{
		public IService CreateService(BaseServiceLoader serviceLoader)
		{
			this.Override();
			if (this.s_service == null)
			{
				LogIt.Error("FacebookServiceFactory", "Unable to find FacebookService.");
			}
            this.s_service.InitService();
			return this.s_service;
		}

		public Type GetServiceType()
		{
			return typeof(IFacebookService);
		}

		private void Override()
		{
			// Null or any other implementation is replaced here, while BaseFacebookService and its
			// subclasses are kept.
			if (!(this.s_service is BaseFacebookService))
			{
				this.s_service = new BaseFacebookService();
			}
		}

		public IFacebookService s_service;
	}
}
