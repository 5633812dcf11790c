/*
 * Represents a minor result code as an immutable value wrapping one string. Fourteen predefined
 * instances cover the known code URIs and are exposed through static properties. FromString turns
 * a non-empty string into the matching predefined instance or a new one. Equality, hashing and the
 * == and != operators all work on the stored string. ValidateResult keeps the minor code as a
 * string in its proxy, treats null or empty as no code, and otherwise parses it through FromString
 * on each read.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections.Generic;
    using System.Linq;
    public class ResultMinor : System.IEquatable<ResultMinor>
    {
        /// <summary>
        /// The code string, set once in the private constructor, so instances come only from the
        /// static fields or from FromString.
        /// </summary>
        private readonly string _value;
        private static readonly ResultMinor _noMatch = new ResultMinor("http://www.w3.org/2002/03/xkms#NoMatch");
        private static readonly ResultMinor _tooManyResponses = new ResultMinor("http://www.w3.org/2002/03/xkms#TooManyResponses");
        private static readonly ResultMinor _incomplete = new ResultMinor("http://www.w3.org/2002/03/xkms#Incomplete");
        private static readonly ResultMinor _failure = new ResultMinor("http://www.w3.org/2002/03/xkms#Failure");
        private static readonly ResultMinor _refused = new ResultMinor("http://www.w3.org/2002/03/xkms#Refused");
        private static readonly ResultMinor _noAuthentication = new ResultMinor("http://www.w3.org/2002/03/xkms#NoAuthentication");
        private static readonly ResultMinor _messageNotSupported = new ResultMinor("http://www.w3.org/2002/03/xkms#MessageNotSupported");
        private static readonly ResultMinor _unknownResponseId = new ResultMinor("http://www.w3.org/2002/03/xkms#UnknownResponseId");
        private static readonly ResultMinor _representRequired = new ResultMinor("http://www.w3.org/2002/03/xkms#RepresentRequired");
        private static readonly ResultMinor _notSynchronous = new ResultMinor("http://www.w3.org/2002/03/xkms#NotSynchronous");
        private static readonly ResultMinor _optionalElementNotSupported = new ResultMinor("http://www.w3.org/2002/03/xkms#OptionalElementNotSupported");
        private static readonly ResultMinor _proofOfPossessionRequired = new ResultMinor("http://www.w3.org/2002/03/xkms#ProofOfPossessionRequired");
        private static readonly ResultMinor _timeInstantNotSupported = new ResultMinor("http://www.w3.org/2002/03/xkms#TimeInstantNotSupported");
        private static readonly ResultMinor _timeInstantOutOfRange = new ResultMinor("http://www.w3.org/2002/03/xkms#TimeInstantOutOfRange");
        /// <summary>
        /// Lookup table for FromString holding each of the fourteen predefined instances; a static
        /// field left out of it would never be returned by FromString.
        /// </summary>
        private static readonly List<ResultMinor> _values = new List<ResultMinor>{_noMatch, _tooManyResponses, _incomplete, _failure, _refused, _noAuthentication, _messageNotSupported, _unknownResponseId, _representRequired, _notSynchronous, _optionalElementNotSupported, _proofOfPossessionRequired, _timeInstantNotSupported, _timeInstantOutOfRange};
        private ResultMinor(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Each static property returns the same cached instance on every call, so FromString hands
        /// back that very object when the string matches.
        /// </summary>
        public static ResultMinor TooManyResponses
        {
            get { return _tooManyResponses; }
        }
        public static ResultMinor Incomplete
        {
            get { return _incomplete; }
        }
        public static ResultMinor Failure
        {
            get { return _failure; }
        }
        public static ResultMinor Refused
        {
            get { return _refused; }
        }
        public static ResultMinor NoAuthentication
        {
            get { return _noAuthentication; }
        }
        public static ResultMinor MessageNotSupported
        {
            get { return _messageNotSupported; }
        }
        public static ResultMinor UnknownResponseId
        {
            get { return _unknownResponseId; }
        }
        public static ResultMinor RepresentRequired
        {
            get { return _representRequired; }
        }
        public static ResultMinor NotSynchronous
        {
            get { return _notSynchronous; }
        }
        public static ResultMinor OptionalElementNotSupported
        {
            get { return _optionalElementNotSupported; }
        }
        public static ResultMinor ProofOfPossessionRequired
        {
            get { return _proofOfPossessionRequired; }
        }
        public static ResultMinor TimeInstantNotSupported
        {
            get { return _timeInstantNotSupported; }
        }
        public static ResultMinor TimeInstantOutOfRange
        {
            get { return _timeInstantOutOfRange; }
        }
        public static ResultMinor NoMatch
        {
            get { return _noMatch; }
        }

        public static ResultMinor FromString(string value)
        {
            // Null or empty input throws ArgumentException, which is why ValidateResult checks for
            // an empty proxy string before calling this.
            if (string.IsNullOrEmpty(value))
                throw new System.ArgumentException("value is null or the empty string.");

            // Example: the string held by TimeInstantOutOfRange returns that very instance, while
            // any other non-empty string returns a new ResultMinor that equals only instances
            // holding the same string.
            return _values.FirstOrDefault(r => r._value == value) ?? new ResultMinor(value);
        }

        public override string ToString()
        {
            return _value;
        }
        public bool Equals(ResultMinor other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the two strings with static object.Equals, which is ordinal and
            // case-sensitive, so codes that differ only in letter case are unequal.
            return Equals(other._value, _value);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An object of any other type, including a string holding the same code, is never
            // equal.
            if (obj.GetType() != typeof (ResultMinor)) return false;
            return Equals((ResultMinor) obj);
        }
        public override int GetHashCode()
        {
            // Hash of the stored string, matching Equals; the null branch can be reached only
            // through the private constructor.
            return _value != null ? _value.GetHashCode() : 0;
        }
        public static bool operator ==(ResultMinor left, ResultMinor right)
        {
            // object.Equals covers nulls: two nulls are equal, a single null is not, and otherwise
            // it calls the virtual Equals.
            return Equals(left, right);
        }
        public static bool operator !=(ResultMinor left, ResultMinor right)
        {
            return !Equals(left, right);
        }
    }
}
