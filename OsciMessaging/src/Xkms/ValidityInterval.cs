/*
 * Presents the proxy's validity bounds as nullable DateTime values, pairing each DateTime field
 * with its Specified flag through the base class's nullable-property helpers.
 */
namespace Osci.Messaging.Xkms
{
    using System;
    using Osci.ProxyTypes.Xkms;
    using Osci.Messaging.Core;

    public class ValidityInterval : FacadeType<ValidityIntervalType>
    {
        public DateTime? NotBefore
        {
            get
            {
                // The getter hands the helper both the value and its flag, and the setter writes
                // the value and the flag together.
                return this.GetNullableProperty(() => this.Inner.NotBefore, () => this.Inner.NotBeforeSpecified);
            }
            set
            {
                this.SetNullableProperty(x => this.Inner.NotBefore = x, value, x => this.Inner.NotBeforeSpecified = x);
            }
        }
        public DateTime? NotOnOrAfter
        {
            get
            {
                return this.GetNullableProperty(() => this.Inner.NotOnOrAfter, () => this.Inner.NotOnOrAfterSpecified);
            }
            set
            {
                this.SetNullableProperty(x => this.Inner.NotOnOrAfter = x, value, x => this.Inner.NotOnOrAfterSpecified = x);
            }
        }
    }
}
