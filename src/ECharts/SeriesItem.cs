/*
 * Renders one ECharts series as JSON text. SeriesItem.json writes the type, adds each optional
 * setting only when it differs from the value the constructor set, and embeds the fragments from
 * the nested ItemStyle, MarkPoint and DataItem types and from Tooltip, ending with the data array.
 * Each nested json getter opens a brace, writes its fields and closes it, and its parent inserts
 * that text unchanged. Names, values, center and radius are inserted as they stand, so callers
 * supply JSON literals.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class SeriesItem : option_base
    {
        /// <summary>
        /// These values are the ones json treats as unset: empty name and stack, zlevel 0, z 2 and
        /// both axis indices 0; data, tooltip, itemStyle, markPoint, center and radius stay null.
        /// </summary>
        public SeriesItem(ChartType _type)
        {
            name = "";
            stack = "";
            zlevel = 0;

            z = 2;

            xAxisIndex = 0;
            yAxisIndex = 0;
            chartType = _type;
        }

        public string json
        {

            get
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("{");
                // type is always written first, so every later field can start with a comma.
                builder.Append(string.Format("\"type\":{0}", EnumHelper.ToString(chartType)));

                if (!name.Equals(""))
                    builder.Append(string.Format(",\"name\":{0}", name));

                // stack is emitted only for bar and line series and, unlike name, is quoted here,
                // so it takes bare text such as total.
                if (stack != "" && (chartType == ChartType.bar || chartType == ChartType.line))
                    builder.Append(string.Format(",\"stack\":\"{0}\"", stack));

                if (zlevel != 0)
                    builder.Append(string.Format(",\"zlevel\":{0}", zlevel.ToString()));

                // z is left out only at 2, the constructor's value, so 0 is written.
                if (z != 2)
                    builder.Append(string.Format(",\"z\":{0}", z.ToString()));

                if (xAxisIndex != 0)
                    builder.Append(string.Format(",\"xAxisIndex\":{0}", xAxisIndex.ToString()));

                if (yAxisIndex != 0)
                    builder.Append(string.Format(",\"yAxisIndex\":{0}", yAxisIndex.ToString()));

                if (tooltip != null)
                    builder.Append(string.Format(",\"tooltip\":{0}", tooltip.json));

                // smooth appears only when true, and barMinHeight only when positive.
                if (smooth)
                    builder.Append(string.Format(",\"smooth\":{0}", smooth.ToString().ToLower()));

                if (barMinHeight > 0)
                    builder.Append(string.Format(",\"barMinHeight\":{0}", barMinHeight.ToString()));

                // center and radius are skipped only when null and are otherwise inserted raw,
                // e.g. "[\"50%\",\"60%\"]".
                if (center != null)
                    builder.Append(string.Format(",\"center\":{0}", center));

                if (radius != null)
                    builder.Append(string.Format(",\"radius\":{0}", radius));

                if (itemStyle != null)
                    builder.Append(string.Format(",\"itemStyle\":{0}", itemStyle.json));

                if (markPoint != null)
                    builder.Append(string.Format(",\"markPoint\":{0}", markPoint.json));

                // data must be assigned before json is read, because a null array makes the Length
                // read throw; an empty array gives "data":[].
                builder.Append(",\"data\":[");
                for (var i = 0; i < data.Length; i++)
                {
                    // A comma goes before every item but the first, so three items give [a,b,c].
                    if (i == 0)
                        builder.Append(data[i].json);
                    else
                        builder.Append(string.Format(",{0}", data[i].json));
                }
                builder.Append("]");

                builder.Append("}");

                return builder.ToString();
            }
        }

        /// <summary>
        /// show starts true and is always written; normal and emphasis are written only when
        /// assigned.
        /// </summary>
        public class ItemStyle:option_base
        {
            public ItemStyle()
            {
                show = true;
            }

            public class ItemStyleItem :option_base
            {
                public class Label : option_base
                {
                    public enum positionType
                    { 
                        inner,
                        outer,
                        top,
                        right,
                        inside,
                        left,
                        bottom,
                        insideLeft,
                        insideRight,
                        insideTop,
                        insideBottom
                    
                    }

                    public Label()
                    {
                        show = false;
                    }

                    public string json
                    {

                        get
                        {
                            StringBuilder builder = new StringBuilder();

                            builder.Append("{");
                            builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                            // position is written only while show is true; the constructor sets
                            // false, so a new label renders {"show":false}.
                            if (show)
                                builder.Append(string.Format(",\"position\":{0}", EnumHelper.ToString(position)));
                            builder.Append("}");

                            return builder.ToString();
                        }
                    }

                    public positionType position { get; set; }	//饼图切片该标签的位置

                }


                public class LabelLine:option_base
                {
                    public LabelLine()
                    {
                        show = false;
                        length = "40";
                    }

                    public string json
                    {

                        get
                        {
                            StringBuilder builder = new StringBuilder();

                            builder.Append("{");
                            builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                            // length is text written raw, and only when shown and different from
                            // the default "40".
                            if (show && length !="40")
                                builder.Append(string.Format(",\"length\":{0}", length));
                            builder.Append("}"); 
                            
                            return builder.ToString();
                        }
                    }

                    public string length { get; set; }	//视觉引导线第一段的长度

                }

                /// <summary>
                /// show is set here but json never writes it; label and labelLine are created up
                /// front because json reads them without checks.
                /// </summary>
                public ItemStyleItem()
                {
                    show = false;
                    label = new Label();
                    labelLine = new LabelLine();
                    mJson = "";
                }

                private string mJson;
                public string json
                {

                    get
                    {

                        // A non-empty string assigned through the setter replaces the generated
                        // text entirely. Assigning "" restores generation, while null makes this
                        // Equals call throw.
                        if (!mJson.Equals(""))
                            return mJson;

                        StringBuilder builder = new StringBuilder();

                        builder.Append("{");
                        builder.Append(string.Format("\"label\":{0}", label.json));
                        builder.Append(string.Format(",\"labelLine\":{0}", labelLine.json));
                        builder.Append("}");

                        return builder.ToString();


                    }
                    set
                    {
                        mJson = value;
                    }
                }


                public Label label { get; set; }	//文字描述相关设置。
                public LabelLine labelLine { get; set; }	//见文字描述相关设置文档。

            }


            public string json
            {

                get
                {


                    StringBuilder builder = new StringBuilder();

                    builder.Append("{");
                    builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));

                    if (normal != null)
                        builder.Append(string.Format(",\"normal\":{0}", normal.json));

                    if (emphasis != null)
                        builder.Append(string.Format(",\"emphasis\":{0}", emphasis.json));


                    builder.Append("}");

                    return builder.ToString();
                }

            }
            public ItemStyleItem normal { get; set; }	//正常样式
            public ItemStyleItem emphasis { get; set; }	//高亮时的样式

           



        }

        /// <summary>
        /// Not derived from option_base, so a data item has no show flag.
        /// </summary>
        public class DataItem
        {

            public DataItem(string _name, string _value)
            {

                name = _name;
                value = _value;

            }
            public string json
            {

                get
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append("{");
                    
                    // name and value are inserted raw, so a text name needs its own quotes, and an
                    // empty value is written as 0: DataItem("\"Mon\"", "") gives
                    // {"name":"Mon","value":0}.
                    builder.Append(string.Format("\"name\":{0},\"value\":{1}",name, value.Equals("")?"0":value));
                    builder.Append("}");
                    return builder.ToString();
                }

            }



            public string name { get; set; }
            public string value { get; set; }
        }

        public class MarkPoint:option_base
        {

            /// <summary>
            /// Effect keeps its own show property instead of inheriting one.
            /// </summary>
            public class Effect
            {

                public enum Type
                {
                    scale,
                    bounce
                }

                public Effect() {
                    show = true;
                    type = Type.scale;
                    loop = true;
                    period = 15;
                    scaleSize = 2;
                    bounceDistance = 10;
                    shadowBlur = 0;
                }

                public string json
                {

                    get
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.Append("{");
                        builder.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                        // type is always written; loop appears only when false.
                        builder.Append(string.Format(",\"type\":{0}", EnumHelper.ToString(type)));

                        if (!loop)
                            builder.Append(string.Format(",\"loop\":{0}", loop.ToString().ToLower()));

                        // period is left out at 15, the constructor's value.
                        if (!period.Equals(15))
                            builder.Append(string.Format(",\"period\":{0}", period.ToString()));


                        // scaleSize is emitted only for the scale type and bounceDistance only for
                        // bounce. Both use invariant culture, so 1.5 prints as 1.5 even under
                        // cultures with a decimal comma.
                        if(type.Equals(Type.scale) && !scaleSize.Equals(2))
                            builder.Append(string.Format(",\"scaleSize\":{0}", scaleSize.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        
                        // bounceDistance is compared with 15 while the constructor sets 10, so a
                        // bounce effect with the default writes "bounceDistance":10.
                        if(type.Equals(Type.bounce) && !bounceDistance.Equals(15))
                            builder.Append(string.Format(",\"bounceDistance\":{0}", bounceDistance.ToString(System.Globalization.CultureInfo.InvariantCulture)));


                        // shadowBlur is likewise compared with 15, so the constructor's 0 is
                        // written and a default Effect ends with "shadowBlur":0.
                        if (!shadowBlur.Equals(15))
                            builder.Append(string.Format(",\"shadowBlur\":{0}", shadowBlur.ToString()));


                        builder.Append("}");

                        return builder.ToString();
                    }

                }




                public bool show { get; set; }	//特效标注是否显示
                public Type type { get; set; }//特效标注运动类型
                public bool loop { get; set; }	//特效标注是否循环显示，循环为持续显示，否则出现一次后就不显示了。
                public int period { get; set; }	//特效标注运动周期，设置周期越大速度越慢。
                public double scaleSize { get; set; }	//放大倍数，类型为'scale'有效
                public double bounceDistance { get; set; }	//跳动幅度，类型为'bounce'有效
                public int shadowBlur { get; set; }	//特效标注阴影模糊度

            }

            public class MarkPointItem
            {

                //'max'	最大值
                //'min'	最小值


                public enum MarkPointType
                {
                    max,
                    min
                }

                /// <summary>
                /// This constructor leaves type at its zero value, max.
                /// </summary>
                public MarkPointItem(string _name)
                {
                    name = _name;
                }

                public MarkPointItem(string _name, MarkPointType _type)
                {
                    name = _name;
                    type = _type;
                }

                public string json
                {

                    get
                    {
                        StringBuilder builder = new StringBuilder();
                        // Doubled braces are literal braces in string.Format; name is inserted
                        // raw, and both fields are always written.
                        builder.Append(string.Format("{{\"name\":{0},\"type\":{1}}}", name, EnumHelper.ToString(type)));
                        return builder.ToString();
                    }

                }

                public string name { get; set; }
                public MarkPointType type { get; set; }
            }

            public MarkPoint()
            {
                // show is set false, but MarkPoint.json never writes it.
                show = false;
            }


            public string json
            {

                get
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append("{");
                    // Each part ends with a comma, which the trim below removes.
                    if (effect != null)
                        builder.Append(string.Format("\"effect\":{0},", effect.json));

                    if (data != null)
                    {
                        builder.Append("\"data\":[");
                        for (var i = 0; i < data.Length; i++)
                        {
                            if(i==0)
                                builder.Append(string.Format("{0}", data[i].json));
                            else
                                builder.Append(string.Format(",{0}", data[i].json));
                        }
                        builder.Append("],");
                    }


                    // If anything followed the opening brace, the last character is that trailing
                    // comma and is dropped; with neither effect nor data the result is {}.
                    if (builder.Length > 1)
                        builder.Remove(builder.Length-1,1);

                    builder.Append("}");

                    return builder.ToString();
                }

            }


            public Effect effect { get; set; }	//标注特效设置
            public MarkPointItem[] data { get; set; }	//标注的数据

        }

        public string stack { get; set; }	//数据堆叠，同个类目轴上系列配置相同的stack值可以堆叠放置
        public int zlevel { get; set; }	//zlevel值，所有图形的zlevel值。
        public int z { get; set; }	//z值，控制图形的前后顺序。z值小的图形会被z值大的图形覆盖。z相比zlevel优先级更低，而且不会创建新的Canvas。
        public int xAxisIndex { get; set; }	//x坐标轴数组下标，索引

        public int yAxisIndex { get; set; }	//y坐标轴数组下标，索引

        public string name { get; set; }	//系列名称，如果启用图例则用于指定数据项

        public ChartType chartType { get; set; }	//系列类型

        public Tooltip tooltip { get; set; }	//视图特殊效果

        public bool smooth { get; set; }	//折线光滑处理

        public int barMinHeight { get; set; }	//最小高度改为0，0

        public ItemStyle itemStyle { get; set; }	//图形样式

        public MarkPoint markPoint { get; set; }	//标注设置
        public DataItem[] data { get; set; }	//数据对象

        public string center { get; set; }	//系列中心位置
        public string radius { get; set; }	//系列半径值


        /// <summary>
        /// Member names reach the output as the series type through EnumHelper.ToString.
        /// </summary>
        public enum ChartType
        {
            line,
            bar,
            scatter,
            k,
            pie,
            radar,
            chord,
            force,
            map
        }

    }



}
