/*
 * Renders an ECharts legend as JSON text, writing show, then x and y when non-empty, orient only
 * when vertical, and data always.
 */
using System;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class Legend : option_base
    {
        public Legend()
        {
            orient = Orient.horizontal;
            x = "";
            y = "";
            data = "[]";
        }

        public string json
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("{");
                builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));

                // x, y and data are inserted as they stand and must already be JSON values, such
                // as "\"center\"" or "[\"A\",\"B\"]".
                if (!x.Equals(""))
                    builder.Append(string.Format(",\"x\":{0}", x));

                if (!y.Equals(""))
                    builder.Append(string.Format(",\"y\":{0}", y));



                // Horizontal is the default and is left out; orient is the one value this class
                // wraps in quotes itself.
                if (orient.Equals(Orient.vertical))
                    builder.Append(string.Format(",\"orient\":\"{0}\"", orient.ToString()));


                // data is always written; it starts as an empty array.
                builder.Append(string.Format(",\"data\":{0}", data));

                builder.Append("}");

                return builder.ToString();
            }
        }

        public string x { get; set; }
        public string y { get; set; }

        public Orient orient { get; set; }

        public string data { get; set; }

    }
}
