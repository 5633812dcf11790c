using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;

namespace Osci.Messaging.OsciTransport
{
    public class TypeOfBusinessScenario : IEquatable<TypeOfBusinessScenario>
    {
        /// <summary>
        /// "*" stands for any scenario; it is kept in the table so FromString gives back this same
        /// instance.
        /// </summary>
        private static readonly TypeOfBusinessScenario _any =
            new TypeOfBusinessScenario("*");
        private static readonly TypeOfBusinessScenario _receipt =
            new TypeOfBusinessScenario("http://www.osci.eu/ws/2008/05/common/urn/messageTypes/Receipt");
        private static readonly TypeOfBusinessScenario _notification =
            new TypeOfBusinessScenario("http://www.osci.eu/ws/2008/05/common/urn/messageTypes/Notification");
        private static readonly TypeOfBusinessScenario _fault =
            new TypeOfBusinessScenario("http://www.osci.eu/ws/2008/05/common/urn/messageTypes/Fault");
        private static readonly TypeOfBusinessScenario _letterStyle =
            new TypeOfBusinessScenario("http://www.osci.eu/ws/2008/05/common/urn/messageTypes/LetterStyle");
        /// <summary>
        /// The known scenarios, checked first by FromString so known strings map to the shared
        /// instances.
        /// </summary>
        private static readonly List<TypeOfBusinessScenario> _values =
            new List<TypeOfBusinessScenario>
                {
                    _any,
                    _receipt,
                    _notification,
                    _fault,
                    _letterStyle,
                };

        private readonly string _value;

        private TypeOfBusinessScenario(string value)
        {
            _value = value;
        }

        /// <summary>
        /// This business is used for any business scenario (within BusinessScenarios).
        /// </summary>
        public static TypeOfBusinessScenario Any
        {
            get { return _any; }
        }

        /// <summary>
        /// This business scenario is a receipt that is sent because there was no other
        /// business scenario defined.
        /// </summary>
        public static TypeOfBusinessScenario Receipt
        {
            get { return _receipt; }
        }

        /// <summary>
        /// This scenario is related with a notification. A notification is like a letter
        /// without content. It only notifies of a letter.
        /// </summary>
        public static TypeOfBusinessScenario Notification
        {
            get { return _notification; }
        }

        /// <summary>
        /// This scenario is used for an error messages.
        /// </summary>
        public static TypeOfBusinessScenario Fault
        {
            get { return _fault; }
        }

        /// <summary>
        /// This scenario is used for an OSCI letter that can be stored as a kind of template.
        /// </summary>
        public static TypeOfBusinessScenario LetterStyle
        {
            get { return _letterStyle; }
        }

        /// <summary>
        /// Gets the business scenario instance from string (used by the MessagingTypeConverter)
        /// </summary>
        public static TypeOfBusinessScenario FromString(string value)
        {
            // Null or empty values are rejected; every other string is accepted.
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("value is null or the empty string.");

            // Unknown values produce a new instance instead of null, so custom scenario URIs work
            // and compare equal by value to one another.
            return _values.FirstOrDefault(r => r._value == value) ?? new TypeOfBusinessScenario(value);
        }
        #region ValueObject methods
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return _value;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(TypeOfBusinessScenario other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Equality compares the URI string alone, so a new instance equals the shared one
            // holding the same value.
            return Equals(other._value, _value);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type check is used, so derived types are never equal.
            if (obj.GetType() != typeof(TypeOfBusinessScenario))
                return false;
            return Equals((TypeOfBusinessScenario)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            return _value == null ? 0 : _value.GetHashCode();
        }


        /// <summary>
        /// Indicates whether two instances are equal.
        /// </summary>
        public static bool operator ==(TypeOfBusinessScenario left, TypeOfBusinessScenario right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two instances are not equal.
        /// </summary>
        public static bool operator !=(TypeOfBusinessScenario left, TypeOfBusinessScenario right)
        {
            return !Equals(left, right);
        }

        #endregion
        /// <summary>
        /// Makes the scenario usable as a WS-Addressing reference header, named
        /// TypeOfBusinessScenario in the OSCI transport namespace, with the URI as its content.
        /// </summary>
        public static implicit operator AddressHeader(TypeOfBusinessScenario instance)
        {
            // A null scenario turns into a null header rather than throwing.
            if (instance != null)
                return AddressHeader.CreateAddressHeader("TypeOfBusinessScenario", "http://www.osci.eu/ws/2008/05/transport", instance._value);
            return null;
        }
    }
}
