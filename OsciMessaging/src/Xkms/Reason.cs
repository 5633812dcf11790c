/*
 * Models a reason URI as an immutable value object. Four predefined instances cover the known
 * values. FromString maps a string back to the matching predefined instance, or to a new one for
 * anything else. Equality compares the stored strings, so a new instance holding a known value
 * still equals the predefined one.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections.Generic;
    using System.Linq;
    public class Reason : System.IEquatable<Reason>
    {
        private readonly string _value;
        private static readonly Reason _issuerTrust = new Reason("http://www.w3.org/2002/03/xkms#IssuerTrust");
        private static readonly Reason _revocationStatus = new Reason("http://www.w3.org/2002/03/xkms#RevocationStatus");
        private static readonly Reason _validityInterval = new Reason("http://www.w3.org/2002/03/xkms#ValidityInterval");
        private static readonly Reason _signature = new Reason("http://www.w3.org/2002/03/xkms#Signature");
        /// <summary>
        /// Lookup table that FromString scans; a predefined field left out of this list would never
        /// be returned by FromString.
        /// </summary>
        private static readonly List<Reason> _values = new List<Reason>{_issuerTrust, _revocationStatus, _validityInterval, _signature};
        private Reason(string value)
        {
            _value = value;
        }

        public static Reason IssuerTrust
        {
            get { return _issuerTrust; }
        }
        public static Reason RevocationStatus
        {
            get { return _revocationStatus; }
        }
        public static Reason ValidityInterval
        {
            get { return _validityInterval; }
        }
        public static Reason Signature
        {
            get { return _signature; }
        }

        internal static Reason FromString(string value)
        {
            // A null string matches no predefined value and yields a Reason whose ToString returns
            // null and whose hash code is 0.
            return _values.FirstOrDefault(r => r._value == value) ?? new Reason(value);
        }

        public override string ToString()
        {
            return _value;
        }
        public bool Equals(Reason other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Static object.Equals on the two strings compares their content ordinally and
            // case-sensitively.
            return Equals(other._value, _value);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Reason)) return false;
            return Equals((Reason) obj);
        }
        public override int GetHashCode()
        {
            return _value != null ? _value.GetHashCode() : 0;
        }
        public static bool operator ==(Reason left, Reason right)
        {
            // object.Equals handles null on either side before calling the virtual Equals, so two
            // null operands compare equal.
            return Equals(left, right);
        }
        public static bool operator !=(Reason left, Reason right)
        {
            return !Equals(left, right);
        }
    }
}
