/*
 * Represents a WS-Addressing RelatesTo header: the UniqueId of a related message plus an optional
 * relationship type. Setters write both values to Inner as strings and also cache them as
 * UniqueId. When the facade wraps an existing proxy, the getters build each UniqueId from Inner on
 * first read and keep it. ToUniqueId returns the related id only when the type is absent or is the
 * default reply type.
 */
namespace Osci.Messaging.WsAddressing
{
    using System;
    using System.Xml;
    using Osci.Messaging.Core;
    using WsAddressingProxy = Osci.ProxyTypes.WsAddressing;

    public class Relationship : FacadeType<WsAddressingProxy.RelatesToType>
    {
        /// <summary>
        /// The WS-Addressing 1.0 reply relationship, which a RelatesTo without a type implies.
        /// </summary>
        private static readonly UniqueId _defaultType = new UniqueId("http://www.w3.org/2005/08/addressing/reply");

        private UniqueId _relationshipType;

        private UniqueId _value;

        /// <summary>
        /// RelationshipType stays null here, which ToUniqueId treats like the reply type.
        /// </summary>
        public Relationship(UniqueId value)
        {
            Value = value;
        }

        public Relationship(UniqueId value, UniqueId relationshipType)
        {
            Value = value;
            RelationshipType = relationshipType;
        }

        internal Relationship()
        {
        }

        public UniqueId RelationshipType
        {
            get
            {
                // A null or empty proxy string yields null, and it is checked again on each read
                // until a value appears.
                if (_relationshipType == null && !String.IsNullOrEmpty(Inner.RelationshipType))
                {
                    _relationshipType = new UniqueId(Inner.RelationshipType);
                }

                return _relationshipType;
            }

            internal set
            {
                _relationshipType = value;
                // Setting null also clears the proxy string, so the getter then returns null.
                Inner.RelationshipType = 
                    value == null ? 
                        null : 
                        value.ToString();
            }
        }

        public UniqueId Value
        {
            get
            {
                // Same lazy parse as RelationshipType: the first non-empty proxy value is cached
                // and returned on later reads.
                if (_value == null && !String.IsNullOrEmpty(Inner.Value))
                {
                    _value = new UniqueId(Inner.Value);
                }

                return _value;
            }

            internal set
            {
                _value = value;
                Inner.Value = 
                    value == null ? 
                        null : 
                        value.ToString();
            }
        }

        public UniqueId ToUniqueId()
        {
            // Example: a relationship built with only a value has a null type, so its Value is
            // returned.
            if (IsDefaultOrEmptyType(RelationshipType))
            {
                return Value;
            }

            // Any other type, such as a custom relationship URI, is not a plain reply, so the
            // conversion throws instead.
            throw new InvalidCastException("A relationship with non-default relationship type cannot be converted to a " +
                "UniqueId.");
        }

        private static bool IsDefaultOrEmptyType(UniqueId relationshipType)
        {
            // UniqueId.Equals compares values, so a type parsed from the same reply URI string
            // matches.
            return
                relationshipType == null ||
                _defaultType.Equals(relationshipType);
        }
    }
}
