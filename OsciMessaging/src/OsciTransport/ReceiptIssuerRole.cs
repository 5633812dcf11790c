using System;
using System.Collections.Generic;
using System.Linq;

namespace Osci.Messaging.OsciTransport
{
    /// <summary>
    /// Identifies the receipt issuer role.
    /// </summary>
    public class ReceiptIssuerRole : IEquatable<ReceiptIssuerRole>
    {
        /// <summary>
        /// Fixed set of known roles; the private constructor stops callers from creating other
        /// ones.
        /// </summary>
        private static readonly ReceiptIssuerRole _messageBox =
            new ReceiptIssuerRole(
                "http://www.osci.eu/ws/2008/05/transport/role/MsgBox");
        private static readonly ReceiptIssuerRole _recipient =
            new ReceiptIssuerRole(
                "http://www.osci.eu/ws/2008/05/transport/role/Recipient");
        /// <summary>
        /// The lookup list for FromString; a new role has to be added here as well so it can be
        /// found.
        /// </summary>
        private static readonly List<ReceiptIssuerRole> _values =
            new List<ReceiptIssuerRole>
                {
                    _messageBox,
                    _recipient,
                };

        private readonly string _value;

        private ReceiptIssuerRole(string value)
        {
            _value = value;
        }

        /// <summary>
        /// This receipt is sent by message box.
        /// </summary>
        public static ReceiptIssuerRole MessageBox
        {
            get { return _messageBox; }
        }

        /// <summary>
        /// This receipt is sent by the intended recipient of the message.
        /// </summary>
        public static ReceiptIssuerRole Recipient
        {
            get { return _recipient; }
        }

        /// <summary>
        /// Gets the ReceiptIssuerRole instance from string (used by the MessagingTypeConverter)
        /// </summary>
        internal static ReceiptIssuerRole FromString(string value)
        {
            // An unknown string returns null rather than a new instance, unlike
            // TypeOfBusinessScenario.FromString.
            return _values.FirstOrDefault(r => r._value == value);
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
        public bool Equals(ReceiptIssuerRole other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Equality is decided by the role URI string alone and is case-sensitive.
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
            // An exact type check is used, so an object of a derived type never counts as equal.
            if (obj.GetType() != typeof(ReceiptIssuerRole))
                return false;
            return Equals((ReceiptIssuerRole)obj);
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
        public static bool operator ==(ReceiptIssuerRole left, ReceiptIssuerRole right)
        {
            // The static object.Equals handles null on either side, so two null operands compare
            // as equal.
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two instances are not equal.
        /// </summary>
        public static bool operator !=(ReceiptIssuerRole left, ReceiptIssuerRole right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
