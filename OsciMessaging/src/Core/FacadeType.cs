using System;

namespace Osci.Messaging.Core
{
    /// <summary>
    /// Represents an abstract base class for an OSCI message type.
    /// </summary>
    public abstract class FacadeType
    {
        /// <summary>
        /// Constructs an instance of the <see cref="FacadeType"/> base class.
        /// </summary>
        /// <param name="proxyType">The proxy type to use as the default.</param>
        protected FacadeType(Type proxyType)
        {
            // The proxy type must have a public parameterless constructor, otherwise Activator
            // throws here.
            Inner = Activator.CreateInstance(proxyType);
        }

        internal object Inner { get; private set; }

        /// <summary>
        /// Builds a facade around an existing proxy instead of a fresh one. The freshly created
        /// default proxy is discarded and replaced by the given proxy.
        /// </summary>
        internal static FacadeType CreateInstance(Type facadeType, object proxy)
        {
            // Passing true lets Activator call the non-public constructors that the facade classes
            // declare as internal.
            FacadeType instance = (FacadeType)Activator.CreateInstance(facadeType, true);
            instance.Inner = proxy;
            return instance;
        }
    }

    /// <summary>
    /// Represents a generic facade type.
    /// </summary>
    /// <typeparam name="TProxy">The type that this facade type wraps.</typeparam>
    public abstract class FacadeType<TProxy> : FacadeType where TProxy : new()
    {
        /// <summary>
        /// Constructs an instance of the <see cref="FacadeType&lt;TProxy&gt;"/> class.
        /// </summary>
        protected FacadeType()
            : base(typeof(TProxy))
        {
        }

        /// <summary>
        /// Hides the untyped base property; the cast throws if Inner holds an object that is not a
        /// TProxy.
        /// </summary>
        internal new TProxy Inner
        {
            get { return (TProxy)base.Inner; }
        }

        /// <summary>
        /// Gets a nullable property value.
        /// </summary>
        /// <typeparam name="T">The type of the nullable value.</typeparam>
        /// <param name="propertyGetter">The function to use to access the nullable value.</param>
        /// <param name="isSpecifiedGetter">The function to use to determine whether the value was specified or not.</param>
        /// <returns>The nullable value.</returns>
        protected T? GetNullableProperty<T>(Func<T> propertyGetter, Func<bool> isSpecifiedGetter) where T : struct
        {
            if (propertyGetter == null)
            {
                throw new ArgumentNullException("propertyGetter");
            }

            if (isSpecifiedGetter == null)
            {
                throw new ArgumentNullException("isSpecifiedGetter");
            }

            // The flag is read first, so an unspecified value comes back as null whatever the
            // field holds.
            if (isSpecifiedGetter())
            {
                return propertyGetter();
            }

            return default(T?);
        }

        /// <summary>
        /// Sets a nullable property value.
        /// </summary>
        /// <typeparam name="T">The type of the nullable value.</typeparam>
        /// <param name="propertySetter">The function to use to set the nullable value.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="isSpecifiedSetter">The function to use to set the flag indicating whether the value was specified.</param>
        protected void SetNullableProperty<T>(Action<T> propertySetter, T? value, Action<bool> isSpecifiedSetter) where T : struct
        {
            if (propertySetter == null)
            {
                throw new ArgumentNullException("propertySetter");
            }

            if (isSpecifiedSetter == null)
            {
                throw new ArgumentNullException("isSpecifiedSetter");
            }

            // The flag is always written, so assigning null clears it and leaves the previous
            // field value in place but unreported.
            isSpecifiedSetter(value.HasValue);

            if (value.HasValue)
            {
                propertySetter(value.Value);
            }
        }
    }
}
