/*
 * Describes how an X.509 token applies to one message item at one point in time. It can also carry
 * a reference to an XKMS validate result and a nullable OCSP no-cache choice. The public
 * constructors chain down to the four-argument string form, which checks the message item
 * reference and writes every value into the proxy; a ValidateResult is reduced to its Id on the
 * way. All state lives in Inner, so reads return the proxy's current values.
 */
namespace Osci.Messaging.OsciTransport
{
    using System;
    using Osci.Messaging.Core;
    using Osci.Messaging.Xkms;
    using OsciTransportProxy = Osci.ProxyTypes.OsciTransport;

    public class X509TokenApplication : FacadeType<OsciTransportProxy.X509TokenInfoTokenApplication>
    {
        /// <summary>
        /// Passes null for OcspNoCache, so no OCSP choice is recorded through the nullable setter.
        /// </summary>
        public X509TokenApplication(string messageItemReference, DateTime timeInstant)
            : this(messageItemReference, timeInstant, null)
        {
        }

        /// <summary>
        /// The cast selects the ValidateResult overload; a bare null third argument would be
        /// ambiguous with the string overload. With it null, no validate-result reference is
        /// stored.
        /// </summary>
        public X509TokenApplication(string messageItemReference, DateTime timeInstant, bool? ocspNoCache)
            : this(messageItemReference, timeInstant, (ValidateResult)null, ocspNoCache)
        {
        }

        /// <summary>
        /// A null validateResult becomes a null reference string, not an exception.
        /// </summary>
        public X509TokenApplication(
            string messageItemReference, 
            DateTime timeInstant, 
            ValidateResult validateResult,
            bool? ocspNoCache)
            : this(messageItemReference, timeInstant, validateResult == null ? null : validateResult.Id, ocspNoCache)
        {
        }

        public X509TokenApplication(
            string messageItemReference, 
            DateTime timeInstant, 
            string validateResultReference,
            bool? ocspNoCache)
        {
            // Only the message item reference is checked; a null validateResultReference is stored
            // as is.
            if (String.IsNullOrEmpty(messageItemReference))
            {
                throw new ArgumentException("messageItemReference is null or the empty string.");
            }

            MessageItemReference = messageItemReference;
            // Assignment order does not matter here, because each property writes its own proxy
            // field.
            ValidateResultReference = validateResultReference;
            TimeInstant = timeInstant;
            OcspNoCache = ocspNoCache;
        }

        internal X509TokenApplication()
        {
        }

        public bool? OcspNoCache
        {
            get 
            { 
                return 
                    GetNullableProperty(() => Inner.ocspNoCache, () => Inner.ocspNoCacheSpecified); 
            } 

            set
            {
                SetNullableProperty(
                    x => Inner.ocspNoCache = x, 
                    value, 
                    x => Inner.ocspNoCacheSpecified = x);
            }
        }

        /// <summary>
        /// The setter is public, unlike those of TimeInstant and MessageItemReference, so the
        /// reference can be changed after construction.
        /// </summary>
        public string ValidateResultReference
        {
            get
            {
                return Inner.validateResultRef;
            }

            set
            {
                Inner.validateResultRef = value;
            }
        }

        public DateTime TimeInstant
        {
            get
            {
                return Inner.TimeInstant;
            }

            private set
            {
                Inner.TimeInstant = value;
            }
        }

        public string MessageItemReference
        {
            get
            {
                return Inner.MsgItemRef;
            }

            private set
            {
                Inner.MsgItemRef = value;
            }
        }

    }
}
