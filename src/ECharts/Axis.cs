/*
 * Renders an ECharts axis as JSON text through the json getter. It writes show first and, only
 * when show is true, the other settings, most of them left out while they hold the constructor's
 * defaults. The nested AxisLabel renders its own fragment the same way and is embedded when
 * assigned. String properties such as name, data and interval are inserted as they stand, so
 * callers pass JSON literals, e.g. name "\"Sales\"" or data "[\"Mon\",\"Tue\"]".
 */
using System;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class Axis : option_base
    {

        /// <summary>
        /// defaultType is never written, leaving the axis type out of the output.
        /// </summary>
        public enum Type
        { 
            /// <summary>
            /// 默认
            /// </summary>
            defaultType = 0,

            /// <summary>
            /// 类目轴
            /// </summary>
            category =1,

            /// <summary>
            /// 数值轴
            /// </summary>
            value = 2,


            time = 3,
            log = 4


        }
        public enum nameLocationType
        { 
            /// <summary>
            /// 开始
            /// </summary>
            start,

            /// <summary>
            /// 结束
            /// </summary>
            end
        }

        public enum positionType
        { 
            left,
            right,
            top,
            bottom
        
        }

        public class AxisLabel : option_base
        {
            public AxisLabel()
            {
                interval = "";
                rotate = 0;
                formatter = "";
            }

            public string json
            {
                get
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append("{");
                    builder.Append(string.Format("\"show\":{0}",show.ToString().ToLower()));

                    // With show false the label renders only {"show":false}.
                    if (show)
                    {

                        // interval and formatter are omitted while empty and rotate while 0,
                        // matching the constructor's values.
                        if (!interval.Equals(""))
                            builder.Append(string.Format(",\"interval\":{0}", interval));

                        if (!rotate.Equals(0))
                            builder.Append(string.Format(",\"rotate\":{0}", rotate.ToString()));

                        if (!formatter.Equals(""))
                            builder.Append(string.Format(",\"formatter\":{0}", formatter));

                    }

                    builder.Append("}");
                        
                    return builder.ToString();
                    
                }
            }

            public string interval { get; set; }	//坐标轴刻度标签的显示间隔，在类目轴中有效。
            public int rotate { get; set; }	//刻度标签旋转的角度，在类目轴的类目标签显示不下的时候可以通过旋转防止标签之间重叠。
        }

        public Axis()
        {
            type = Type.defaultType;
            name = "";
            nameLocation = nameLocationType.end;
            boundaryGap = true;
            scale = true;
            splitNumber = 0;
            data = "";
        }

        public string json
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("{");
                builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));

                if(show)
                {

                    // Enum values go through EnumHelper.ToString and are inserted with no quotes
                    // added here.
                    if(!type.Equals(Type.defaultType))
                        builder.Append(string.Format(",\"type\":{0}",EnumHelper.ToString(type)));

                    // position is always written, even at its zero value, left.
                    builder.Append(string.Format(",\"position\":{0}", EnumHelper.ToString(position)));

                    if (!name.Equals(""))
                        builder.Append(string.Format(",\"name\":{0}", name));

                    // Only start is written, since end is the default.
                    if (!nameLocation.Equals(nameLocationType.end))
                        builder.Append(string.Format(",\"nameLocation\":{0}", EnumHelper.ToString(nameLocation)));

                    // scale is written only when true, and the constructor sets true, so a new
                    // visible axis emits "scale":true.
                    if (scale)
                        builder.Append(string.Format(",\"scale\":{0}", scale.ToString().ToLower()));

                    // A splitNumber of 0 or below counts as unset.
                    if (splitNumber > 0)
                        builder.Append(string.Format(",\"splitNumber\":{0}", splitNumber.ToString()));


                    // boundaryGap defaults to true and is written only when turned off.
                    if (!boundaryGap)
                        builder.Append(string.Format(",\"boundaryGap\":{0}", boundaryGap.ToString().ToLower()));

                    if (axisLabel != null)
                        builder.Append(string.Format(",\"axisLabel\":{0}", axisLabel.json));


                    if (!data.Equals(""))
                        builder.Append(string.Format(",\"data\":{0}", data));
                }

                builder.Append("}");

                return builder.ToString();
                
            }
        }

        public Type type { get; set; }	//坐标轴类型。
        public positionType position { get; set; }	// 标轴类位置
        public string name { get; set; }	//  坐标轴名称
        public nameLocationType nameLocation {get;set;}	//坐标轴名称位置
        public int splitNumber { get; set; }

        public bool scale { get; set; }
        public AxisLabel axisLabel { get; set; }

        public bool boundaryGap { get; set; }
        public string data { get; set; }	//坐标轴刻度数据
    
    }
}
