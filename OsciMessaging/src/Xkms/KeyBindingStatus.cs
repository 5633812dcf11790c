/*
 * Exposes a key-binding status proxy. The status value is converted between two enum types, and
 * each of the three reason lists is translated between the proxy's string arrays and Reason
 * objects, with null kept as null rather than turned into an empty sequence.
 */
namespace Osci.Messaging.Xkms
{
    using System.Collections.Generic;
    using Osci.ProxyTypes.Xkms;
    using System.Linq;
    using Osci.Messaging.Core;
    public class KeyBindingStatus : FacadeType<StatusType>
    {
        public KeyBindingStatusValue StatusValue
        {
            // The cast maps by underlying numeric value, so the members of KeyBindingStatusValue
            // and KeyBindingEnum must correspond one for one.
            get { return (KeyBindingStatusValue)this.Inner.StatusValue; }
            set { this.Inner.StatusValue = (KeyBindingEnum)value; }
        }
        public IEnumerable<Reason> ValidReasons
        {
            get
            {
                // Select is lazy: strings become Reason objects, reusing predefined ones where
                // they match, only when the result is enumerated.
                return this.Inner.ValidReason == null ? null : this.Inner.ValidReason.Select(Reason.FromString);
            }
            set
            {
                this.Inner.ValidReason = value == null ? null : value.Select(r => r.ToString()).ToArray();
            }
        }
        public IEnumerable<Reason> InvalidReasons
        {
            get
            {
                return this.Inner.InvalidReason == null ? null : this.Inner.InvalidReason.Select(Reason.FromString);
            }
            set
            {
                this.Inner.InvalidReason = value == null ? null : value.Select(r => r.ToString()).ToArray();
            }
        }
        public IEnumerable<Reason> IndeterminateReasons
        {
            get
            {
                return this.Inner.IndeterminateReason == null ? null : this.Inner.IndeterminateReason.Select(Reason.FromString);
            }
            set
            {
                this.Inner.IndeterminateReason = value == null ? null : value.Select(r => r.ToString()).ToArray();
            }
        }
    }
}
