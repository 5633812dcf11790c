using System.Linq;
using Osci.Messaging.OsciTransport;

namespace Osci
{
	/// <summary>
	/// Represents an Osci endpoint containing service, port, and business scenario.
	/// </summary>
	public class OsciEndpoint
	{
		internal OsciEndpoint(string service, string port, TypeOfBusinessScenario typeOfBusinessScenario)
		{
			Service = service;
			Port = port;
			TypeOfBusinessScenario = typeOfBusinessScenario;
		}

		/// <summary>
		/// Gets the service name from the WSDL.
		/// </summary>
		public string Service
		{
			get; private set;
		}

		/// <summary>
		/// Gets the port name from the WSDL.
		/// </summary>
		public string Port
		{
			get; private set;
		}

		/// <summary>
		/// Gets the type of business scenario.
		/// </summary>
		public TypeOfBusinessScenario TypeOfBusinessScenario
		{
			get; private set;
		}

		#region Equality members

		/// <summary>
		/// Shows whether this object instance equals the specified object instance.
		/// </summary>
		/// <param name="other">An object instance for an equality comparison.</param>
		/// <returns>Indicates whether both object instances are equal</returns>
		public bool Equals(OsciEndpoint other)
		{
			// Service and Port are compared with null-aware object Equals, so two endpoints whose
			// names are both null count as equal.
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Equals(other.Service, Service) && Equals(other.Port, Port) &&
				   Equals(other.TypeOfBusinessScenario, TypeOfBusinessScenario);
		}

		/// <summary>
		/// Shows whether this object instance equals the specified object instance.
		/// </summary>
		/// <param name="obj">The object instance to compare for equality.</param>
		/// <returns>Indicates whether both object instances are equal</returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// The exact type is checked, so an instance of a derived class never equals a base
			// OsciEndpoint.
			if (obj.GetType() != typeof(OsciEndpoint))
			{
				return false;
			}
			return Equals((OsciEndpoint)obj);
		}

		/// <summary>
		/// Returns an integer for this object instance that is suitable for use in hashing
		/// algorithms and data structures such as a hash table.
		/// </summary>
		/// <returns>A 32-bit signed integer that contains the hash code for the endpoint.</returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// The unchecked block lets the multiplication wrap on overflow instead of
				// throwing, and null fields contribute 0, which keeps the hash consistent with
				// Equals.
				int result = (Service != null ? Service.GetHashCode() : 0);
				result = (result * 397) ^ (Port != null ? Port.GetHashCode() : 0);
				result = (result * 397) ^ (TypeOfBusinessScenario != null ? TypeOfBusinessScenario.GetHashCode() : 0);
				return result;
			}
		}

		/// <summary>
		/// Compares two endpoint instances to determine whether the instances
		/// are same.
		/// </summary>
		/// <param name="left">The source endpoint to compare.</param>
		/// <param name="right">The destination endpoint to compare.</param>
		/// <returns>Is true when the two instances are equal; otherwise, false.</returns>
		public static bool operator ==(OsciEndpoint left, OsciEndpoint right)
		{
			// The static object.Equals handles a null on either side before it calls the instance
			// override.
			return Equals(left, right);
		}

		/// <summary>
		/// Compares two endpoint instances to determine whether the instances
		/// are same.
		/// </summary>
		/// <param name="left">The source endpoint to compare.</param>
		/// <param name="right">The destination endpoint to compare.</param>
		/// <returns>Is true when the two instances are not equal; otherwise, false.</returns>
		public static bool operator !=(OsciEndpoint left, OsciEndpoint right)
		{
			return !Equals(left, right);
		}
		#endregion
	}
}
