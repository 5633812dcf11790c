// Stand-in for an OSCI Transport 2 endpoint with a message box, on 127.0.0.1 (System.Net.HttpListener,
// SOAP 1.2 with WS-Addressing 1.0). It serves its WSDL at /osci?wsdl, stores every OSCIRequest in
// its message box and answers the message box requests from what the box holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OsciServer
{
	public class OsciServer
	{
		private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
		private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
		private static readonly XNamespace Osci = "http://www.osci.eu/ws/2008/05/transport";
		private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		private const string MessageTypes = "http://www.osci.eu/ws/2008/05/transport/urn/messageTypes/";
		private const string Reasons = "http://www.osci.eu/ws/2008/05/transport/MsgBox/reasons/";
		/// <summary>The scenario of a message that names none in a TypeOfBusinessScenario header.</summary>
		private const string DefaultScenario = "http://www.osci.eu/ws/2008/05/common/urn/messageTypes/LetterStyle";

		private readonly object _lock = new object();
		private readonly List<StoredMessage> _box = new List<StoredMessage>();
		private readonly Dictionary<string, OpenBox> _openBoxes = new Dictionary<string, OpenBox>();
		private HttpListener _listener;
		private Thread _thread;

		public int Port { get; private set; }

		public string WsdlUri
		{
			get { return "http://127.0.0.1:" + Port + "/osci?wsdl"; }
		}

		/// <summary>The request envelopes the box holds, oldest first.</summary>
		public IEnumerable<XDocument> Messages
		{
			get { lock (_lock) return _box.Select(m => m.Envelope).ToList(); }
		}

		/// <summary>Starts listening; port 0 picks a free port.</summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true };
			_thread.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				if (context.Request.HttpMethod == "GET" && context.Request.Url.Query.Equals("?wsdl", StringComparison.OrdinalIgnoreCase))
				{
					Reply(context, 200, "text/xml; charset=utf-8", Wsdl());
					return;
				}
				XDocument request;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					request = XDocument.Parse(reader.ReadToEnd());
				XDocument response;
				try
				{
					response = Answer(request);
				}
				catch (SoapFaultException fault)
				{
					response = Envelope(request, "http://www.w3.org/2005/08/addressing/soap/fault", null,
						new XElement(Soap + "Fault",
							new XElement(Soap + "Code", new XElement(Soap + "Value", "soap:Sender")),
							new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), fault.Message))));
					Reply(context, 500, "application/soap+xml; charset=utf-8", response.ToString(SaveOptions.DisableFormatting));
					return;
				}
				Reply(context, 200, "application/soap+xml; charset=utf-8", response.ToString(SaveOptions.DisableFormatting));
			}
			catch (Exception e)
			{
				Reply(context, 500, "text/plain; charset=utf-8", e.ToString());
			}
		}

		private static void Reply(HttpListenerContext context, int status, string contentType, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private string Wsdl()
		{
			using (var stream = typeof(OsciServer).Assembly.GetManifestResourceStream("OsciServer.osci.wsdl"))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd().Replace("@PORT@", Port.ToString());
		}

		private XDocument Answer(XDocument request)
		{
			var action = (string)Header(request, Wsa + "Action");
			switch (action)
			{
				case MessageTypes + "OSCIRequest":
					return Store(request);
				case MessageTypes + "MsgBoxStatusListRequest":
					return StatusList(request);
				case MessageTypes + "MsgBoxFetchRequest":
					return Fetch(request);
				case MessageTypes + "MsgBoxGetNextRequest":
					return GetNext(request);
				case MessageTypes + "MsgBoxCloseRequest":
					return Close(request);
				default:
					throw new SoapFaultException("The endpoint does not serve the action " + action + ".");
			}
		}

		/// <summary>
		/// Stores the request envelope and answers what was stored, with a delivery receipt when
		/// the request demands one.
		/// </summary>
		private XDocument Store(XDocument request)
		{
			var message = new StoredMessage
			{
				Id = (string)Header(request, Wsa + "MessageID") ?? "urn:uuid:" + Guid.NewGuid(),
				Envelope = new XDocument(request),
				Delivery = DateTime.UtcNow
			};
			int count;
			lock (_lock)
			{
				_box.Add(message);
				count = _box.Count;
			}
			var demand = Header(request, Osci + "DeliveryReceiptDemand");
			// The receipt holds only ReceiptInfo and carries no signature, whereas an OSCI
			// Transport 2 delivery receipt is signed by the message box that issues it.
			var receipt = demand == null ? null : new XElement(Osci + "DeliveryReceipt", ReceiptInfo(request, message, (bool?)demand.Attribute("echoRequest") == true));
			var body = new XElement(Osci + "OSCIResponse",
				new XElement(Osci + "Stored",
					new XAttribute("MessageID", message.Id),
					new XAttribute("MsgSize", message.Size),
					new XAttribute("MessagesInBox", count),
					message.Body.Elements().Select(e => new XElement(Osci + "Content", e.Name.ToString()))));
			return Envelope(request, MessageTypes + "OSCIResponse", new[] { receipt }, body);
		}

		private static XElement ReceiptInfo(XDocument request, StoredMessage message, bool echo)
		{
			var timestamps = new XElement(Osci + "MsgTimeStamps");
			var requested = Header(request, Osci + "MsgTimeStamps");
			if (requested != null)
				timestamps.Add(requested.Element(Osci + "ObsoleteAfter"));
			timestamps.Add(new XElement(Osci + "Delivery", message.Delivery));
			return new XElement(Osci + "ReceiptInfo",
				new XAttribute(Wsu + "Id", "urn:uuid:" + Guid.NewGuid()),
				new XAttribute("ReceiptIssuerRole", "http://www.osci.eu/ws/2008/05/transport/role/MsgBox"),
				new XElement(Wsa + "MessageID", message.Id),
				timestamps,
				Headers(request, Wsa + "RelatesTo"),
				new XElement(Osci + "To", new XElement(Wsa + "Address", (string)Header(request, Wsa + "To"))),
				Headers(request, Wsa + "From"),
				new XElement(Wsa + "ReplyTo", Header(request, Wsa + "ReplyTo") == null ? null : Header(request, Wsa + "ReplyTo").Elements()),
				echo ? new XElement(Osci + "RequestEcho", Convert.ToBase64String(Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting)))) : null);
		}

		/// <summary>
		/// Lists the attributes of the matching messages, at most maxListItems of them; the rest
		/// wait for MsgBoxGetNextRequest.
		/// </summary>
		private XDocument StatusList(XDocument request)
		{
			var body = Body(request).Element(Osci + "MsgBoxStatusListRequest");
			var box = Open(body.Element(Osci + "MsgSelector"), false, (int?)body.Attribute("maxListItems"));
			return NextStatusList(request, box);
		}

		private XDocument NextStatusList(XDocument request, OpenBox box)
		{
			List<StoredMessage> page;
			lock (_lock)
			{
				page = box.Pending.Take(box.MaxListItems ?? int.MaxValue).ToList();
				box.Pending.RemoveRange(0, page.Count);
			}
			return Envelope(request, MessageTypes + "MsgBoxResponse", new[] { MsgBoxResponse(box, page.Count) },
				new XElement(Osci + "MsgStatusList", page.Select(Attributes)));
		}

		/// <summary>Answers the first matching message whole and marks it fetched.</summary>
		private XDocument Fetch(XDocument request)
		{
			var selector = Body(request).Element(Osci + "MsgBoxFetchRequest").Element(Osci + "MsgSelector");
			return NextMessage(request, Open(selector, true, 1));
		}

		private XDocument NextMessage(XDocument request, OpenBox box)
		{
			StoredMessage message;
			lock (_lock)
			{
				message = box.Pending.FirstOrDefault();
				if (message != null)
				{
					box.Pending.RemoveAt(0);
					message.InitialFetch = message.InitialFetch ?? DateTime.UtcNow;
				}
			}
			return Envelope(request, MessageTypes + "MsgBoxResponse", new[] { MsgBoxResponse(box, message == null ? 0 : 1) },
				message == null ? null : new XElement(message.Envelope.Root));
		}

		private XDocument GetNext(XDocument request)
		{
			var body = Body(request).Element(Osci + "MsgBoxGetNextRequest");
			var box = Find(body);
			return box.ForFetch ? NextMessage(request, box) : NextStatusList(request, box);
		}

		/// <summary>Closes the box request and removes the messages the recipient names as received.</summary>
		private XDocument Close(XDocument request)
		{
			var body = Body(request).Element(Osci + "MsgBoxCloseRequest");
			var box = Find(body);
			var received = body.Elements(Osci + "LastMsgReceived").Select(e => e.Value).ToList();
			lock (_lock)
			{
				_openBoxes.Remove(box.Id);
				_box.RemoveAll(m => received.Contains(m.Id));
			}
			return Envelope(request, MessageTypes + "MsgBoxCloseResponse", null, new XElement(Osci + "MsgBoxCloseResponse"));
		}

		private OpenBox Open(XElement selector, bool forFetch, int? maxListItems)
		{
			var box = new OpenBox { Id = "urn:uuid:" + Guid.NewGuid(), ForFetch = forFetch, MaxListItems = maxListItems };
			lock (_lock)
			{
				box.Pending.AddRange(_box.Where(m => Matches(selector, m)));
				_openBoxes.Add(box.Id, box);
			}
			return box;
		}

		private OpenBox Find(XElement body)
		{
			var id = (string)body.Attribute("MsgBoxRequestID");
			lock (_lock)
			{
				OpenBox box;
				if (id == null || !_openBoxes.TryGetValue(id, out box))
					throw new SoapFaultException("Unknown message box request " + id + ".");
				return box;
			}
		}

		private static bool Matches(XElement selector, StoredMessage message)
		{
			if (selector == null)
				return true;
			var ids = selector.Elements(Wsa + "MessageID").Select(e => e.Value).ToList();
			var relatesTo = selector.Elements(Wsa + "RelatesTo").Select(e => e.Value).ToList();
			var from = (DateTime?)selector.Element(Osci + "MsgBoxEntryTimeFrom");
			var to = (DateTime?)selector.Element(Osci + "MsgBoxEntryTimeTo");
			return (ids.Count == 0 || ids.Contains(message.Id))
				&& (relatesTo.Count == 0 || Headers(message.Envelope, Wsa + "RelatesTo").Any(r => relatesTo.Contains(r.Value)))
				&& (from == null || message.Delivery >= from.Value.ToUniversalTime())
				&& (to == null || message.Delivery <= to.Value.ToUniversalTime())
				&& !((bool?)selector.Attribute("newEntry") == true && message.InitialFetch.HasValue);
		}

		private XElement MsgBoxResponse(OpenBox box, int answered)
		{
			var response = new XElement(Osci + "MsgBoxResponse", new XAttribute("MsgBoxRequestID", box.Id));
			if (answered == 0)
				response.Add(new XElement(Osci + "NoMessageAvailable", new XAttribute("reason", Reasons + "NoMatch")));
			else
				lock (_lock) response.Add(new XElement(Osci + "ItemsPending", box.Pending.Count));
			return response;
		}

		private static XElement Attributes(StoredMessage message)
		{
			var obsoleteAfter = Header(message.Envelope, Osci + "MsgTimeStamps") == null ? null : Header(message.Envelope, Osci + "MsgTimeStamps").Element(Osci + "ObsoleteAfter");
			return new XElement(Osci + "MsgAttributes",
				new XElement(Wsa + "MessageID", message.Id),
				Headers(message.Envelope, Wsa + "RelatesTo"),
				Headers(message.Envelope, Wsa + "From"),
				new XElement(Osci + "TypeOfBusinessScenario", (string)Header(message.Envelope, Osci + "TypeOfBusinessScenario") ?? DefaultScenario),
				new XElement(Osci + "MsgSize", message.Size),
				obsoleteAfter == null ? null : new XElement(Osci + "ObsoleteAfterDate", obsoleteAfter.Value),
				new XElement(Osci + "DeliveryTime", message.Delivery),
				message.InitialFetch == null ? null : new XElement(Osci + "InitialFetchedTime", message.InitialFetch.Value));
		}

		/// <summary>
		/// A reply to the request; its ReplyTo names this endpoint, where a receipt for the reply
		/// would go.
		/// </summary>
		private XDocument Envelope(XDocument request, string action, IEnumerable<XElement> headers, XElement body)
		{
			return new XDocument(new XElement(Soap + "Envelope",
				new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "wsa", Wsa),
				new XElement(Soap + "Header",
					new XElement(Wsa + "Action", new XAttribute(Soap + "mustUnderstand", "1"), action),
					new XElement(Wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
					Header(request, Wsa + "MessageID") == null ? null : new XElement(Wsa + "RelatesTo", (string)Header(request, Wsa + "MessageID")),
					new XElement(Wsa + "To", new XAttribute(Soap + "mustUnderstand", "1"), "http://www.w3.org/2005/08/addressing/anonymous"),
					new XElement(Wsa + "ReplyTo", new XElement(Wsa + "Address", "http://127.0.0.1:" + Port + "/osci")),
					headers),
				new XElement(Soap + "Body", body)));
		}

		private static XElement Header(XDocument envelope, XName name)
		{
			return Headers(envelope, name).FirstOrDefault();
		}

		private static IEnumerable<XElement> Headers(XDocument envelope, XName name)
		{
			var header = envelope.Root.Element(Soap + "Header");
			return header == null ? Enumerable.Empty<XElement>() : header.Elements(name).Select(e => new XElement(e));
		}

		private static XElement Body(XDocument envelope)
		{
			return envelope.Root.Element(Soap + "Body");
		}

		private class StoredMessage
		{
			public string Id;
			public XDocument Envelope;
			public DateTime Delivery;
			public DateTime? InitialFetch;

			public XElement Body
			{
				get { return Envelope.Root.Element(Soap + "Body"); }
			}

			/// <summary>The size in bytes of the payload, the body's contents.</summary>
			public int Size
			{
				get { return Encoding.UTF8.GetByteCount(string.Concat(Body.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)))); }
			}
		}

		private class OpenBox
		{
			public string Id;
			public bool ForFetch;
			public int? MaxListItems;
			public readonly List<StoredMessage> Pending = new List<StoredMessage>();
		}

		private class SoapFaultException : Exception
		{
			public SoapFaultException(string message) : base(message)
			{
			}
		}
	}
}
