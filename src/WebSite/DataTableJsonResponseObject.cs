using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WebSite
{
    /// <summary>The rows of a data table, as the admin tables read them (aaData).</summary>
    [DataContract]
    public class DataTableJsonResponseObject
    {
        [DataMember]
        public List<object[]> aaData { get; set; }
    }
}
