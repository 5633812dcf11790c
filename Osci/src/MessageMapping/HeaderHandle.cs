/*
 * Gives read and write access to one field or property of a given message object, together with
 * the qualified name of the SOAP header it stands for. ValueType, GetValue and SetValue each
 * switch on the member kind and throw InvalidOperationException for anything other than a field or
 * property.
 */
using System;
using System.Reflection;

namespace Osci.MessageMapping
{
	internal class HeaderHandle
	{
		private readonly MemberInfo _member;
		/// <summary>
		/// The object the member is read from and written to, which the reflector sets to the
		/// message instance; reflection does not use it for a static member.
		/// </summary>
		private readonly object _instance;

		public HeaderHandle(string name, string @namespace, MemberInfo member, object instance)
		{
			_member = member;
			_instance = instance;
			
			// Both are null for the handle of the additional-headers member.
			Name = name;
			Namespace = @namespace;
		}

		public string Name { get; private set; }
		public string Namespace { get; private set; }
		
		public Type ValueType
		{
			get
			{
				if (_member is FieldInfo)
				{
					return ((FieldInfo)_member).FieldType;
				}
				else if (_member is PropertyInfo)
				{
					return ((PropertyInfo)_member).PropertyType;
				}
				else
				{
					throw new InvalidOperationException();
				}
			}
		}

		public object GetValue()
		{
			if (_member is FieldInfo)
			{
				return ((FieldInfo)_member).GetValue(_instance);
			}
			else if (_member is PropertyInfo)
			{
				return ((PropertyInfo)_member).GetValue(_instance, null);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		public void SetValue(object value)
		{
			if (_member is FieldInfo)
			{
				((FieldInfo)_member).SetValue(_instance, value);
			}
			else if (_member is PropertyInfo)
			{
				((PropertyInfo)_member).SetValue(_instance, value, null);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}
	}
}
