/*
 * Records header names as local-name and namespace pairs, tests membership, and merges several
 * collections into a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Osci.MessageMapping
{
    class HeaderNameCollection
    {
        public void Add(string localName, string @namespace)
        {
            _names.Add(new Tuple<string, string>(localName, @namespace));
        }


        public bool Contains(string localName, string @namespace)
        {
            // Both parts must match exactly; Add keeps duplicates, and Contains scans the list
            // linearly.
            return _names.Any((p) => p.Item1 == localName && p.Item2 == @namespace);
        }


        public static HeaderNameCollection Concat(params HeaderNameCollection[] collections)
        {
            var newCollection = new HeaderNameCollection();
            foreach (var collection in collections)
            {
                // Entries are copied, so later Adds to an input collection do not affect the
                // merged one.
                newCollection._names.AddRange(collection._names);
            }
            return newCollection;
        }


        readonly List<Tuple<string, string>> _names = new List<Tuple<string, string>>();
    }
}
