using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Osci.Messaging.Core
{
    /// <summary>
    /// This class initializes the cache the MessagingTypeConverter uses to convert facade to proxy types and vice versa.
    /// </summary>
    public class ProxyTypesInfo
    {
        /// <summary>
        /// The type scan runs once, when the class is first used, and the result is shared.
        /// </summary>
        private static readonly ProxyTypesInfo _instance = new ProxyTypesInfo();
        private readonly List<Assembly> _proxyTypeAssemblies = new List<Assembly>();
        private readonly List<Tuple<Type, Type>> _proxyFacadeTypeRelations = new List<Tuple<Type, Type>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyTypesInfo"/> class.
        /// </summary>
        private ProxyTypesInfo()
        {
            // One (proxy, facade) pair is stored per concrete facade; each proxy assembly appears
            // only once in the list.
            foreach (Type facadeType in FindFacadeTypes())
            {
                Type proxyType = GetProxyTypeFromFacade(facadeType);

                // add assembly of the proxy type as a assembly the library has to generate serializers for
                Assembly proxyTypeAssembly = proxyType.Assembly;
                _proxyFacadeTypeRelations.Add(new Tuple<Type, Type>(proxyType, facadeType));
                if (!_proxyTypeAssemblies.Contains(proxyTypeAssembly))
                    _proxyTypeAssemblies.Add(proxyTypeAssembly);
            }
        }

        /// <summary>
        /// Finds all facade types like <c>ReceiptInfo</c>.
        /// </summary>
        private static IEnumerable<Type> FindFacadeTypes()
        {
            Type facadeBase = typeof(FacadeType);
            Assembly messagingAssembly = facadeBase.Assembly;
            // Only the assembly that defines FacadeType is scanned, so facades in other assemblies
            // are never registered.
            return messagingAssembly.GetTypes().Where(
                type => !type.IsAbstract && facadeBase.IsAssignableFrom(type));
        }

        /// <summary>
        /// Finds the proxy type used inside a given facade type.
        /// </summary>
        private static Type GetProxyTypeFromFacade(Type facadeType)
        {
            // Assumes the direct base type is the generic FacadeType with the proxy type as its
            // first type argument; a facade deriving through another class would map to the wrong
            // type or throw.
            return facadeType.BaseType.GetGenericArguments().First();
        }

        /// <summary>
        /// Gets the proxy assemblies the library has to generate serializers for.
        /// </summary>
        public static IEnumerable<Assembly> ProxyTypeAssemblies
        {
            get { return _instance._proxyTypeAssemblies; }
        }

        /// <summary>
        /// Gets the proxy type information for the facade type.
        /// </summary>
        /// <param name="facadeType">Facade type to find the proxy type for.</param>
        internal static Type GetProxyType(Type facadeType)
        {
            // Linear search; an unregistered type gives null.
            Tuple<Type, Type> proxyFacadeTuple =
                _instance._proxyFacadeTypeRelations.FirstOrDefault(p => p.Item2 == facadeType);

            return proxyFacadeTuple == null ? null : proxyFacadeTuple.Item1;
        }

        /// <summary>
        /// Gets the facade type information for the proxy type.
        /// </summary>
        /// <param name="proxyType">Proxy type to find the facade type for.</param>
        internal static Type GetFacadeType(Type proxyType)
        {
            Tuple<Type, Type> proxyFacadeTuple =
                _instance._proxyFacadeTypeRelations.FirstOrDefault(p => p.Item1 == proxyType);

            return proxyFacadeTuple == null ? null : proxyFacadeTuple.Item2;
        }
    }
}
