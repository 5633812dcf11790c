using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Osci.Messaging.Serialization;

namespace Osci
{
	/// <summary>
	/// Encapsulates an exception that is thrown when an OSCI messaging error occurs.
	/// </summary>
	[Serializable]
	public class OsciException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OsciException"/> class without 
		/// a specified error message.
		/// </summary>
		public OsciException()
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="OsciException"/> class with a 
		/// specified error message.
		/// </summary>
		/// <param name="message">The detailing message to sent with the exception.</param>
		public OsciException(string message) : base(message)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="OsciException"/> class with a 
		/// specified error message.
		/// </summary>
		/// <param name="message">The detailing message to sent with the exception.</param>
		/// <param name="inner">The wrapped exception to sent with this exception.</param>
		public OsciException(string message, Exception inner) : base(message, inner)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="OsciException"/> class with a 
		/// specified error message.
		/// </summary>
		/// <param name="message">The detailing message to sent with the exception.</param>
		/// <param name="inner">The wrapped exception to sent with this exception.</param>
		/// <param name="soapFault">The SOAP fault to sent with this exception.</param>
		public OsciException(string message, Exception inner, FaultException soapFault) : base(message, inner)
		{ SoapFault = soapFault;}

		/// <summary>
		/// Initializes a new instance of the <see cref="OsciException"/> class with
		/// serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		protected OsciException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}

		/// <summary>
		/// Gets the wrapped SOAP fault as <see cref="FaultException"/>.
		/// </summary>
		public FaultException SoapFault
		{
			// This is null for every constructor except the one that takes a fault, and it is not
			// restored by the serialization constructor.
			get; private set;
		}
	}
}
