/*
 * Finds by reflection which fields and properties of a message object map to SOAP headers, and
 * wraps each in a mapper bound to that object. The first call to any getter scans fields and then
 * properties, once, under a lock. Each member is classified by the first attribute it carries,
 * checked in the order WS-Addressing, OSCI, additional headers, so a member yields at most one
 * mapper. The getters return the live lists and the single additional-headers mapper, which stays
 * null when no member has that attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Osci.MessageMapping
{
	internal class OsciMessageReflector
	{
		private readonly object _lock = new object();

		/// <summary>
		/// Checked both before and inside the lock so the scan runs once even if getters are called
		/// at the same time.
		/// </summary>
		private bool _isInitialized = false;

		private readonly object _message;
		private readonly Type _messageType;
		private readonly List<WsAddressingHeaderMapper> _wsAddressing = new List<WsAddressingHeaderMapper>();
		private readonly List<OsciMessageHeaderMapper> _osci = new List<OsciMessageHeaderMapper>();
		private AdditionalMessageHeadersMapper _additional;

		public OsciMessageReflector(object message)
		{
			_message = message;
			_messageType = message.GetType();
		}

		public IEnumerable<WsAddressingHeaderMapper> GetWsAddressingHeaderMappers()
		{
			Initialize();
			return _wsAddressing;
		}

		public IEnumerable<OsciMessageHeaderMapper> GetOsciHeaderMappers()
		{
			Initialize();
			return _osci;
		}

		public AdditionalMessageHeadersMapper GetAdditionalHeadersMapper()
		{
			Initialize();
			return _additional;
		}

		private void Initialize()
		{
			if (!_isInitialized)
			{
				lock (_lock)
				{
					if (!_isInitialized)
					{
						ReflectFields();
						ReflectProperties();
						_isInitialized = true;
					}
				}
			}
		}

		private void ReflectFields()
		{
			foreach (FieldInfo fieldInfo in GetFields())
			{
				var wsAddressingAttribute = GetCustomAttribute<WsAddressingMessageHeaderAttribute>(fieldInfo);
				if (wsAddressingAttribute != null)
				{
					// WS-Addressing headers always use the 2005/08 addressing namespace, because
					// that attribute has no namespace of its own.
					_wsAddressing.Add(new WsAddressingHeaderMapper(new HeaderHandle(wsAddressingAttribute.Name ?? fieldInfo.Name, "http://www.w3.org/2005/08/addressing", fieldInfo, _message), wsAddressingAttribute.IsCollection));
					continue;
				}

				var osciAttribute = GetCustomAttribute<OsciMessageHeaderAttribute>(fieldInfo);
				if (osciAttribute != null)
				{
					_osci.Add(new OsciMessageHeaderMapper(new HeaderHandle(osciAttribute.Name ?? fieldInfo.Name, osciAttribute.Namespace ?? "http://www.osci.eu/ws/2008/05/transport", fieldInfo, _message), osciAttribute.IsCollection));
					continue;
				}

				var additionalHeadersAttribute = GetCustomAttribute<AdditionalMessageHeadersAttribute>(fieldInfo);
				if (additionalHeadersAttribute != null)
				{
					// Only one additional-headers mapper is kept, and a later match replaces an
					// earlier one; since properties are scanned after fields, a property wins over
					// a field.
					_additional = new AdditionalMessageHeadersMapper(new HeaderHandle(null, null, fieldInfo, _message));
					continue;
				}
			}
		}

		private void ReflectProperties()
		{
			foreach (PropertyInfo propertyInfo in GetProperties())
			{
				var wsAddressingAttribute = GetCustomAttribute<WsAddressingMessageHeaderAttribute>(propertyInfo);
				if (wsAddressingAttribute != null)
				{
					_wsAddressing.Add(new WsAddressingHeaderMapper(new HeaderHandle(wsAddressingAttribute.Name ?? propertyInfo.Name, "http://www.w3.org/2005/08/addressing", propertyInfo, _message), wsAddressingAttribute.IsCollection));
					continue;
				}

				var osciAttribute = GetCustomAttribute<OsciMessageHeaderAttribute>(propertyInfo);
				if (osciAttribute != null)
				{
					_osci.Add(new OsciMessageHeaderMapper(new HeaderHandle(osciAttribute.Name ?? propertyInfo.Name, osciAttribute.Namespace ?? "http://www.osci.eu/ws/2008/05/transport", propertyInfo, _message), osciAttribute.IsCollection));
					continue;
				}

				var additionalHeadersAttribute = GetCustomAttribute<AdditionalMessageHeadersAttribute>(propertyInfo);
				if (additionalHeadersAttribute != null)
				{
					_additional = new AdditionalMessageHeadersMapper(new HeaderHandle(null, null, propertyInfo, _message));
					continue;
				}
			}
		}

		private IEnumerable<FieldInfo> GetFields()
		{
			// Instance and static members of any visibility are scanned. From base classes,
			// reflection returns no private members, and it returns static ones only through
			// FlattenHierarchy.
			return _messageType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
		}

		private IEnumerable<PropertyInfo> GetProperties()
		{
			return _messageType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
		}

		private static T GetCustomAttribute<T>(MemberInfo member)
		{
			// Inherited attributes are included, and null is returned when the member has none of
			// type T.
			return (T)member.GetCustomAttributes(typeof(T), true).FirstOrDefault();
		}
	}
}
