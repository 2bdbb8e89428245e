/*
 * A titled list of Tables rows, for grouped display.
 */
using System.Collections.Generic;

namespace ZALNOZA
{
    public class TablesGrp : List<Tables>
    {
        public string Heading { get; set; }
    }
}
