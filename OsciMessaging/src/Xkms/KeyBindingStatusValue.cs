namespace Osci.Messaging.Xkms
{
    /// <summary>
    /// Defines whether the public key is bound to the part identified by the associated "KeyInfoConfirmationData".
    /// (The local part of the element with the QName Valid, "Valid", is prefixed by namespace for this specification, "http://www.w3.org/2002/03/xkms#").
    /// </summary>
    public enum KeyBindingStatusValue
    {
        /// <summary>
        /// Numeric values set the order Valid, Invalid, Indeterminate; renumbering changes stored
        /// or compared integer values.
        /// </summary>
        Indeterminate = 2,
        Invalid = 1,
        Valid = 0,
    }
}
