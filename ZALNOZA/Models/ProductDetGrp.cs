/*
 * A product list with a heading and a head type, for grouped lists; detail returns the group
 * itself.
 */
using System.Collections.Generic;

namespace ZALNOZA
{
    public class ProductDetGrp : List<ProductDet>
    {
        public string Heading { get; set; }
        public int HeadType { get; set; }
        public IList<ProductDet> detail => this;
    }
}
