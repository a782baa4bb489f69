using System;
using System.Collections.Generic;
using System.Text;

namespace Oblelor.Import
{
    /// <summary>
    /// One attribute of a WooCommerce product, as its postmeta "_product_attributes" holds it: a PHP
    /// serialized array (key: array of name, value, position, is_visible, is_variation, is_taxonomy).
    /// </summary>
    public class ProductAttribWooCommerce
    {
        /// <summary>Its name ("Couleur"; "pa_taille" for a global attribute, whose values are terms).</summary>
        public string AttribName { get; set; }
        /// <summary>Its value as written in the product (values separated by " | "); empty for a global attribute.</summary>
        public string AttribValue { get; set; }
        /// <summary>Used for the product's variations.</summary>
        public bool IsVariation { get; set; }

        /// <summary>The attributes of the meta value, in its order; null when it is not a serialized array.</summary>
        public static List<ProductAttribWooCommerce> MetaValueToAttrib(string metaValue)
        {
            if (string.IsNullOrWhiteSpace(metaValue))
            {
                return null;
            }
            var data = Encoding.UTF8.GetBytes(metaValue.Trim());
            var position = 0;
            try
            {
                if (!(Unserialize(data, ref position) is Dictionary<string, object> array))
                {
                    return null;
                }
                var attribs = new List<ProductAttribWooCommerce>();
                foreach (var item in array.Values)
                {
                    if (item is Dictionary<string, object> fields)
                    {
                        attribs.Add(new ProductAttribWooCommerce
                        {
                            AttribName = fields.TryGetValue("name", out var name) ? Convert.ToString(name) : null,
                            AttribValue = fields.TryGetValue("value", out var value) ? Convert.ToString(value) : null,
                            IsVariation = fields.TryGetValue("is_variation", out var isVariation) && Convert.ToString(isVariation) == "1",
                        });
                    }
                }
                return attribs;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>The PHP value at the position (string, integer or float as text, an array as a dictionary by key, null for N), moving past it.</summary>
        private static object Unserialize(byte[] data, ref int position)
        {
            var type = (char)data[position];
            if (type == 'N')
            {
                position += 2;
                return null;
            }
            position += 2;
            if (type == 's')
            {
                var length = int.Parse(ReadTo(data, ref position, ':'));
                var text = Encoding.UTF8.GetString(data, position + 1, length);
                position += length + 3;
                return text;
            }
            if (type == 'a')
            {
                var count = int.Parse(ReadTo(data, ref position, ':'));
                position++;
                var array = new Dictionary<string, object>();
                for (var i = 0; i < count; i++)
                {
                    var key = Convert.ToString(Unserialize(data, ref position));
                    array[key] = Unserialize(data, ref position);
                }
                position++;
                return array;
            }
            if (type == 'i' || type == 'b' || type == 'd')
            {
                return ReadTo(data, ref position, ';');
            }
            throw new FormatException("PHP type " + type);
        }

        private static string ReadTo(byte[] data, ref int position, char end)
        {
            var at = Array.IndexOf(data, (byte)end, position);
            if (at < 0)
            {
                throw new FormatException("no " + end);
            }
            var text = Encoding.ASCII.GetString(data, position, at - position);
            position = at + 1;
            return text;
        }
    }
}
