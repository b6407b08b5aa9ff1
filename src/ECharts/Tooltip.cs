/*
 * Renders an ECharts tooltip as JSON text. Tooltip.json always writes show and trigger, adds other
 * settings only when they differ from fixed defaults, and embeds AxisPointer when one is assigned.
 * AxisPointer always writes its type and embeds each of its three Style objects only when that
 * style's show is true. Color and style strings are inserted as they stand, so the defaults
 * already carry escaped quotes.
 */
using System;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class Tooltip : option_base
    {

        public enum triggerType
        {

            /// <summary>
            /// 数据项图形触发，主要在散点图，饼图等无类目轴的图表中使用。
            /// 对于柱状图、折线图等具有类目轴的图表一般使用 axis。
            /// </summary>
            item,   //数据项图形触发，主要在散点图，饼图等无类目轴的图表中使用。

            /// <summary>
            /// 坐标轴触发，主要在柱状图，折线图等会使用类目轴的图表中使用。
            /// </summary>
            axis
        }

        public class AxisPointer
        {

            public enum Type
            {

                /// <summary>
                /// 直线
                /// </summary>
                line,

                /// <summary>
                /// 十字
                /// </summary>
                cross,

                /// <summary>
                /// 阴影
                /// </summary>
                shadow,

                /// <summary>
                /// 无辅助线
                /// </summary>
                none
            }

            public class Style : option_base
            {

                /// <summary>
                /// Hidden by default, so AxisPointer writes no style until a caller sets show to
                /// true.
                /// </summary>
                public Style()
                {
                    show = false;
                }

                public string color { get; set; }
                public string width { get; set; }
                public string type { get; set; }

                public string json
                {
                    get
                    {
                        // The three values are inserted raw, which is why the constructor quotes
                        // colors and text widths such as auto but leaves numeric widths bare.
                        return string.Format("{{type:{0},color:{1},width:{2}}}", type, color, width);
                    }
                }

            }

            public AxisPointer()
            {
                // shadow is the default type, and each style below gets its own preset color,
                // width and line type.
                type = Type.shadow;

                lineStyle = new Style();
                lineStyle.color = "\"#48b\"";
                lineStyle.width = "2";
                lineStyle.type = "\"solid\"";

                crossStyle = new Style();
                crossStyle.color = "\"#1e90ff\"";
                crossStyle.width = "1";
                crossStyle.type = "\"dashed\"";

                shadowStyle = new Style();
                shadowStyle.color = "\"rgba(150,150,150,0.2)\"";
                shadowStyle.width = "\"auto\"";
                shadowStyle.type = "\"default\"";



            }


            public string json
            {

                get
                {

                    StringBuilder builder = new StringBuilder();

                    builder.Append("{");

                    builder.Append(string.Format("\"type\":{0}", EnumHelper.ToString(type)));


                    if (lineStyle.show)
                        builder.Append(string.Format(",\"lineStyle\":{0}", lineStyle.json));

                    if (crossStyle.show)
                        builder.Append(string.Format(",\"crossStyle\":{0}", crossStyle.json));

                    if (shadowStyle.show)
                        builder.Append(string.Format(",\"shadowStyle\":{0}", shadowStyle.json));

                    builder.Append("}");

                    return builder.ToString();
                }


            }



            public Type type { get; set; }
            public Style lineStyle { get; set; }
            public Style crossStyle { get; set; }
            public Style shadowStyle { get; set; }

        }

        public Tooltip()
        {
            this.trigger = triggerType.axis;
            // The stored default includes its quotes, and json compares against the same quoted
            // text to leave it out.
            this.backgroundColor = "\"rgba(0,0,0,0.7)\"";
            // 0.5 differs from the 0.4 that json treats as the default, so a new tooltip writes
            // "transitionDuration":0.5.
            transitionDuration = 0.5;

            this.showDelay = 20;

            this.hideDelay = 60;
        }


        public string json
        {

            get
            {

                StringBuilder builder = new StringBuilder();

                builder.Append("{");
                builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                
                builder.Append(string.Format(",\"trigger\":{0}", EnumHelper.ToString(this.trigger)));

                // An empty backgroundColor is also left out.
                if (!this.backgroundColor.Equals("\"rgba(0,0,0,0.7)\"") && !this.backgroundColor.Equals(""))
                    builder.Append(string.Format(",\"backgroundColor\":{0}", this.backgroundColor));

                // The delays are omitted at the constructor's values of 20 and 60.
                if (!this.showDelay.Equals(20))
                    builder.Append(string.Format(",\"showDelay\":{0}", this.showDelay.ToString()));

                if (!this.hideDelay.Equals(60))
                    builder.Append(string.Format(",\"hideDelay\":{0}", this.hideDelay.ToString()));

                if (!this.transitionDuration.Equals(0.4))
                    builder.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, ",\"transitionDuration\":{0}", this.transitionDuration));

                // axisPointer stays null unless assigned, since the constructor does not create
                // one.
                if (this.axisPointer != null)
                    builder.Append(string.Format(",\"axisPointer\":{0}", this.axisPointer.json));


                if (!this.formatter.Equals(""))
                    builder.Append(string.Format(",\"formatter\":{0}", this.formatter));


                builder.Append("}");

                return builder.ToString();
            }


        }


        /// <summary>
        /// 触发方式
        /// </summary>
        public triggerType trigger { get; set; }

        /// <summary>
        /// 背景色
        /// </summary>
        public string backgroundColor { get; set; }


        public double transitionDuration { get; set; }//动画变换时间 '0.4'

        public int showDelay { get; set; }//显示延时，地图与线无关，20

        public int hideDelay { get; set; }	//隐藏延时，60

        public AxisPointer axisPointer { get; set; }	//坐标轴指示器
    }
}
