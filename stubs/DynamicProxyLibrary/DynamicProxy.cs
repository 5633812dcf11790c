// Replacement for the outside dynamic WCF proxy library: a run-time generated WCF client, used
// through reflection.
using System;
using System.ServiceModel.Description;

namespace DynamicProxyLibrary
{
	public class DynamicProxy
	{
		private readonly object _client;

		internal DynamicProxy(object client, ServiceEndpoint endpoint)
		{
			_client = client;
			Endpoint = endpoint;
		}

		/// <summary>The endpoint of the client, whose contract's operations the calls go through.</summary>
		public ServiceEndpoint Endpoint { get; private set; }

		/// <summary>The generated client class.</summary>
		public Type ProxyType
		{
			get { return _client.GetType(); }
		}

		public object GetProperty(string name)
		{
			return ProxyType.GetProperty(name).GetValue(_client, null);
		}

		/// <summary>
		/// Calls a method of the client; an exception of the call comes out as the
		/// TargetInvocationException that holds it.
		/// </summary>
		public object CallMethod(string name, params object[] parameters)
		{
			return ProxyType.GetMethod(name).Invoke(_client, parameters);
		}
	}
}
