/*
 * Defines the two layout directions, horizontal and vertical, as an enum.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace TORNEBEX.ECharts
{
    public enum Orient
    {
        horizontal,
        vertical
    }
}
