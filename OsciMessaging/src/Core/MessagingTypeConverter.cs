using System;

namespace Osci.Messaging.Core
{
    /// <summary>
    /// Converts between the WCF proxy types and this library's facade types using the mappings
    /// found by ProxyTypesInfo.
    /// </summary>
    public static class MessagingTypeConverter
    {
        /// <summary>
        /// Gets the proxy type that is used internally with a given facade type.
        /// </summary>
        /// <param name="facadeType">The facade type to find the associated proxy type for.</param>
        public static Type GetProxyType(Type facadeType)
        {
            return ProxyTypesInfo.GetProxyType(facadeType);
        }

        /// <summary>
        /// Gets the facade type that is associated with a proxy type.
        /// </summary>
        /// <param name="proxyType">The proxy type to find the associated facade type for</param>
        public static Type GetFacadeType(Type proxyType)
        {
            return ProxyTypesInfo.GetFacadeType(proxyType);
        }

        /// <summary>
        /// Converts a proxy type from the wcf infrastructure to a facade type from this library (if possible).
        /// </summary>
        /// <param name="proxy">The proxy type to be converted.</param>
        public static object ConvertToFacadeType(object proxy)
        {
            // Null in gives null out, so optional proxy members convert without needing checks by
            // the caller.
            if (proxy == null)
                return null;

            Type facadeType = ProxyTypesInfo.GetFacadeType(proxy.GetType());
            // A proxy type that has no registered facade throws instead of returning null.
            if (facadeType == null)
                throw new InvalidCastException();

            // A new facade is created on every call; the same proxy converted twice gives two
            // separate wrappers.
            return FacadeType.CreateInstance(facadeType, proxy);
        }

        /// <summary>
        /// Converts a facade type from this library to its associated proxy type.
        /// </summary>
        /// <param name="value">The facade type to be converted.</param>
        public static object ConvertToProxyType(this object value)
        {
            if (value == null)
                return null;

            // Returns the wrapped proxy object itself, not a copy.
            if (value is FacadeType)
                return ((FacadeType)value).Inner;

            throw new InvalidCastException();
        }

    }

}
