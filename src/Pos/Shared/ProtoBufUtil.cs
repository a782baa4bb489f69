using System;
using System.Linq;
using ProtoBuf.Meta;

namespace Pos.Shared
{
    /// <summary>Protocol buffers of the objects sent to the point-of-sale clients.</summary>
    public static class ProtoBufUtil
    {
        private static readonly Type[] SentTypes = { typeof(InternetOrder), typeof(OrderLine) };

        /// <summary>Describes each sent type to protobuf-net: its public stored properties (not JsonIgnore) by name, numbered from 1.</summary>
        public static void Startup()
        {
            foreach (var type in SentTypes.Where(t => !RuntimeTypeModel.Default.IsDefined(t)))
            {
                var meta = RuntimeTypeModel.Default.Add(type, false);
                var number = 1;
                foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute), true)).OrderBy(p => p.Name))
                {
                    meta.Add(number++, property.Name);
                }
            }
            RuntimeTypeModel.Default.CompileInPlace();
        }
    }
}
