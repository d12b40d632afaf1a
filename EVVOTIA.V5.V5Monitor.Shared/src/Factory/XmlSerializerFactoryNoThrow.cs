/*
 * Keeps one XmlSerializer per Type, built by XmlSerializer.FromTypes, in a static dictionary
 * guarded by SyncRootCache. Create looks in the cache first. On a miss it locks the Type object,
 * so that one thread at a time builds a given type's serializer, then checks again, builds it
 * outside the cache lock and stores it, while serializers for other types can be built in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EVVOTIA.V5.V5Monitor.Shared.Factory
{
    public static class XmlSerializerFactoryNoThrow
    {
        public static Dictionary<Type, XmlSerializer> _cache = new Dictionary<Type,XmlSerializer>();
        private static object SyncRootCache = new object();

        public static XmlSerializer Create(Type type)
        {
            XmlSerializer serializer;
            lock (SyncRootCache)
            {
                if (_cache.TryGetValue(type, out serializer))
                {
                    return serializer;
                }

            }

            lock (type)
            {
                lock (SyncRootCache)
                {
                    if (_cache.TryGetValue(type, out serializer))
                    {
                        return serializer;
                    }

                }

                serializer = XmlSerializer.FromTypes(new[] { type })[0];

                lock (SyncRootCache)
                {
                    _cache[type] = serializer;
                }

            }

            return serializer;
        }
    }
}
