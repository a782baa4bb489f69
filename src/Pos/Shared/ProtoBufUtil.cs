using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf.Meta;

namespace Pos.Shared
{
    /// <summary>Protocol buffers of the objects sent to the point-of-sale clients.</summary>
    public static class ProtoBufUtil
    {
        private static readonly Type[] SentTypes = { typeof(InternetOrder), typeof(Transaction), typeof(SaleStats) };

        /// <summary>
        /// Describes each sent type to protobuf-net, with the classes its properties hold: their
        /// public stored properties (not JsonIgnore, but for the lists kept in a table of their own
        /// such as Transaction.Lines) by name, numbered from 1.
        /// </summary>
        public static void Startup()
        {
            foreach (var type in SentTypes)
            {
                Describe(type);
            }
            RuntimeTypeModel.Default.CompileInPlace();
        }

        /// <summary>Writes the list as a protocol buffer (protobuf-net's list of T).</summary>
        public static void SendToStream<T>(System.IO.Stream stream, List<T> list)
        {
            Describe(typeof(T));
            ProtoBuf.Serializer.Serialize(stream, list);
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static void Describe(Type type)
        {
            if (RuntimeTypeModel.Default.IsDefined(type))
            {
                return;
            }
            var meta = RuntimeTypeModel.Default.Add(type, false);
            var number = 1;
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite && (!p.IsDefined(typeof(JsonIgnoreAttribute), true) || IsList(p.PropertyType))).OrderBy(p => p.Name))
            {
                meta.Add(number++, property.Name);
                var held = IsList(property.PropertyType)
                    ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
                if (held.IsClass && held != typeof(string))
                {
                    Describe(held);
                }
            }
        }
    }
}
