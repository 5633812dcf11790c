using System;
using System.Collections.Generic;
using System.Linq;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Represents the reason for why no message is available from an OSCI 2.0 message box.
    /// </summary>
    public class MessageBoxReason : IEquatable<MessageBoxReason>
    {
        /// <summary>
        /// Known reasons are kept as singletons so that FromString returns the same instances for
        /// these URIs.
        /// </summary>
        private static readonly MessageBoxReason _noMatch = new MessageBoxReason("http://www.osci.eu/ws/2008/05/transport/MsgBox/reasons/NoMatch");
        private static readonly MessageBoxReason _searchArgumentsInvalid = new MessageBoxReason("http://www.osci.eu/ws/2008/05/transport/MsgBox/reasons/SearchArgsInvalid");
        private static readonly MessageBoxReason _requestIdInvalid = new MessageBoxReason("http://www.osci.eu/ws/2008/05/transport/MsgBox/reasons/RequestIdInvalid");
        private static readonly List<MessageBoxReason> _values = new List<MessageBoxReason>
        {
            _noMatch, _searchArgumentsInvalid, _requestIdInvalid
        };

        private readonly string _value;
        private MessageBoxReason(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets the value indicating that no suitable message has been found.
        /// </summary>
        public static MessageBoxReason NoMatch
        {
            get { return _noMatch; }
        }

        /// <summary>
        /// Gets the value indicating that invalid search arguments have been used.
        /// </summary>
        public static MessageBoxReason SearchArgumentsInvalid
        {
            get { return _searchArgumentsInvalid; }
        }

        /// <summary>
        /// Gets the value indicating that an unknown request ID has been used.
        /// </summary>
        public static MessageBoxReason RequestIdInvalid
        {
            get { return _requestIdInvalid; }
        }

        /// <summary>
        /// Unknown strings still produce a reason instead of failing; such instances compare equal
        /// to others with the same value through Equals.
        /// </summary>
        internal static MessageBoxReason FromString(string value)
        {
            return _values.FirstOrDefault(r => r._value == value) ?? new MessageBoxReason(value);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return _value;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(MessageBoxReason other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Value-based equality, so a reason built from an unknown string equals another built
            // from the same string.
            return Equals(other._value, _value);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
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

            // An exact type check, so an instance of a subclass never compares equal.
            if (obj.GetType() != typeof(MessageBoxReason))
            {
                return false;
            }

            return Equals((MessageBoxReason)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hash matches Equals because both depend only on _value.
            return _value != null ? _value.GetHashCode() : 0;
        }

        /// <summary>
        /// Indicates whether the specified objects are equal.
        /// </summary>
        /// <param name="left">The first <see cref="MessageBoxReason"/> object to compare.</param>
        /// <param name="right">The second <see cref="MessageBoxReason"/> object to compare.</param>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        public static bool operator ==(MessageBoxReason left, MessageBoxReason right)
        {
            // Calls object.Equals, which handles nulls before dispatching to the overridden
            // Equals.
            return Equals(left, right);
        }

        /// <summary>
        /// Indicates whether the specified objects are not equal.
        /// </summary>
        /// <param name="left">The first <see cref="MessageBoxReason"/> object to compare.</param>
        /// <param name="right">The second <see cref="MessageBoxReason"/> object to compare.</param>
        /// <returns>true if the specified objects are not equal; otherwise, false.</returns>
        public static bool operator !=(MessageBoxReason left, MessageBoxReason right)
        {
            return !Equals(left, right);
        }
    }
}
