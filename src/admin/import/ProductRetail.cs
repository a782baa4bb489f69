/*
 * Holds a product code with three 16-bit numbers. ToString writes them in the "Code-X-Y-Z" text
 * form, and Parse reads that form back.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Oblelor;
using Oblelor.Database;
using Common;
using Pos.Shared;

namespace WebSite.Admin.import
{
    public class ProductRetail
    {
        public string Code;
        public UInt16 X;

        public UInt16 Y;

        public UInt16 Z;

        public ProductRetail( string code, UInt16 x, UInt16 y, UInt16 z)
        {
            Code = code;
            X = x;
            Y = y;
            Z = z;

        }
        public ProductRetail() { }

        public override string ToString()
        {
            return string.Format("{0}-{1}-{2}-{3}", Code, X, Y, Z);
        }

        /// <summary>
        /// Parse splits on '-' and reads the first four parts: "ABC-1-2-3" gives Code "ABC" with
        /// X=1, Y=2 and Z=3. Each number is read with Util.StrToInt and then cast to UInt16.
        /// </summary>
        public static ProductRetail Parse(string raw)
        {
            string[] data = raw.Split("-".ToCharArray());
            ProductRetail p = new ProductRetail();
            p.Code = data[0];
            p.X = (UInt16)Util.StrToInt(data[1]);
            p.Y = (UInt16)Util.StrToInt(data[2]);
            p.Z = (UInt16)Util.StrToInt(data[3]);
            return p;
        }
    }
}
