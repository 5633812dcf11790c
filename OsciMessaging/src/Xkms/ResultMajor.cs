/*
 * Represents a major result code as an immutable value backed by a string. Six predefined
 * instances hold the known code URIs. FromString returns the predefined instance whose string
 * matches, or wraps any other non-empty string in a new instance. Equality, hashing and the == and
 * != operators all use the stored string, so codes parsed from a message compare equal to the
 * predefined ones. ValidateResult stores the code as a string in its proxy and parses it back
 * through FromString on each read.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections.Generic;
    using System.Linq;
    public class ResultMajor : System.IEquatable<ResultMajor>
    {
        private readonly string _value;
        private static readonly ResultMajor _success = new ResultMajor("http://www.w3.org/2002/03/xkms#Success");
        private static readonly ResultMajor _versionMismatch = new ResultMajor("http://www.w3.org/2002/03/xkms#VersionMismatch");
        private static readonly ResultMajor _sender = new ResultMajor("http://www.w3.org/2002/03/xkms#Sender");
        private static readonly ResultMajor _receiver = new ResultMajor("http://www.w3.org/2002/03/xkms#Receiver");
        private static readonly ResultMajor _represent = new ResultMajor("http://www.w3.org/2002/03/xkms#Represent");
        private static readonly ResultMajor _pending = new ResultMajor("http://www.w3.org/2002/03/xkms#Pending");
        /// <summary>
        /// FromString searches this list; a predefined instance is returned by reference only if it
        /// is listed here.
        /// </summary>
        private static readonly List<ResultMajor> _values = new List<ResultMajor>{_success, _versionMismatch, _sender, _receiver, _represent, _pending};
        private ResultMajor(string value)
        {
            _value = value;
        }

        public static ResultMajor Success
        {
            get { return _success; }
        }
        public static ResultMajor VersionMismatch
        {
            get { return _versionMismatch; }
        }
        public static ResultMajor Sender
        {
            get { return _sender; }
        }
        public static ResultMajor Receiver
        {
            get { return _receiver; }
        }
        public static ResultMajor Represent
        {
            get { return _represent; }
        }
        public static ResultMajor Pending
        {
            get { return _pending; }
        }

        public static ResultMajor FromString(string value)
        {
            // Rejects null and empty input, which means ValidateResult.ResultMajor throws
            // ArgumentException while its proxy string is unset.
            if (string.IsNullOrEmpty(value))
                throw new System.ArgumentException("value is null or the empty string.");

            // Unknown but non-empty codes are kept rather than rejected: a string absent from the
            // list becomes a new instance whose ToString returns that string unchanged.
            return _values.FirstOrDefault(r => r._value == value) ?? new ResultMajor(value);
        }

        public override string ToString()
        {
            return _value;
        }
        public bool Equals(ResultMajor other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other._value, _value);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (ResultMajor)) return false;
            return Equals((ResultMajor) obj);
        }
        public override int GetHashCode()
        {
            // Hash of the stored string, consistent with Equals: equal strings give equal hash
            // codes.
            return _value != null ? _value.GetHashCode() : 0;
        }
        public static bool operator ==(ResultMajor left, ResultMajor right)
        {
            // object.Equals treats two nulls as equal and a single null as unequal; otherwise it
            // calls the virtual Equals.
            return Equals(left, right);
        }
        public static bool operator !=(ResultMajor left, ResultMajor right)
        {
            return !Equals(left, right);
        }
    }
}
