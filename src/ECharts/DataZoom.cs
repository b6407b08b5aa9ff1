/*
 * Renders an ECharts data zoom as JSON text; show, start and end are always written, and the
 * constructor's 0 and 100 select the full range.
 */
using System;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class DataZoom : option_base
    {
        public string json
        {

            get
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("{");
                // Nothing here is skipped when show is false.
                builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                builder.Append(string.Format(",\"start\":{0}", start.ToString()));
                builder.Append(string.Format(",\"end\":{0}", end.ToString()));
                builder.Append("}");



                return builder.ToString();
            }
        }

        public DataZoom()
        {
            show = true;
            start = 0;
            end = 100;
        }

        public int start { get; set; }	//数据窗口范围的起始百分比。范围是：0 ~ 100
        public int end { get; set; }	//数据窗口范围的结束百分比。范围是：0 ~ 100
    }
}
