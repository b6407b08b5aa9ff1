/*
 * Builds ECharts chart options as text by hand, without a serializer. option.json asks each
 * section that is set for its own json and joins the results into one object. Toolbox holds a
 * Feature, which holds the dataView, magicType, restore and saveAsImage tools and writes only
 * those whose show flag is on. Most string properties are inserted raw, so they must already hold
 * literal text, such as x = "\"center\"" with its quotes or lang as a bracketed array. DataView
 * puts unquoted function source into its output, so the result is a JavaScript object literal for
 * the browser, not strict JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TORNEBEX.ECharts
{
    public class EnumHelper
    {
        /// <summary>
        /// Writes an enum value's name wrapped in double quotes, so Orient.horizontal becomes
        /// "horizontal" with its quotes; a null value gives an empty string.
        /// </summary>
        public static string ToString(Enum oEnum)
        {
            if (oEnum != null) { return string.Format("\"{0}\"", oEnum.ToString()); }
            else { return ""; }
        }
    }
    /// <summary>
    /// Base for the option sections: each section starts visible, with show = true, and with an
    /// empty formatter.
    /// </summary>
    public abstract class option_base
    {
        public option_base()
        {
            show = true;
            formatter = "";
        }
        public bool show { get; set; }
        public string formatter { get; set; }
    }
    public class option
    {
        public option()
        {
        }
        public Title title { get; set; }
        public Toolbox toolbox { get; set; }
        public Tooltip tooltip { get; set; }
        public Legend legend { get; set; }
        public Axis[] xAxis { get; set; }
        public Axis[] yAxis { get; set; }
        public SeriesItem[] series { get; set; }
        public DataZoom dataZoom { get; set; }
        /// <summary>
        /// Sections are written in a fixed order: title, toolbox, tooltip, legend, dataZoom, xAxis,
        /// yAxis, series. Each is skipped when null. Every section except series is followed by a
        /// comma, and the last comma is cut at the end.
        /// </summary>
        public string json
        {
            get
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("{");
                if (title != null) strJson.Append(string.Format("\"title\":{0},", title.json));
                if (toolbox != null) strJson.Append(string.Format("\"toolbox\":{0},", toolbox.json));
                if (tooltip != null) strJson.Append(string.Format("\"tooltip\":{0},", tooltip.json));
                if (legend != null) strJson.Append(string.Format("\"legend\":{0},", legend.json));
                if (dataZoom != null) strJson.Append(string.Format("\"dataZoom\":{0},", dataZoom.json));
                // An axis array is written only when it has at least one element, so an empty
                // array leaves the key out instead of writing []. The first element goes in bare
                // and each later one after a comma.
                if (xAxis != null)
                    if (xAxis.Length > 0)
                    {
                        strJson.Append(string.Format("\"xAxis\":[{0}", xAxis[0].json));
                        for (int i = 1; i < xAxis.Length; i++)
                        {
                            strJson.Append(string.Format(",{0}", xAxis[i].json));
                        }
                        strJson.Append("],");
                    }
                if (yAxis != null)
                    if (yAxis.Length > 0)
                    {
                        strJson.Append(string.Format("\"yAxis\":[{0}", yAxis[0].json));
                        for (int i = 1; i < yAxis.Length; i++)
                        {
                            strJson.Append(string.Format(",{0}", yAxis[i].json));
                        }
                        strJson.Append("],");
                    }
                // series closes its array with no comma, because it is the last section that can
                // be written.
                if (series != null)
                    if (series.Length > 0)
                    {
                        strJson.Append(string.Format("\"series\":[{0}", series[0].json));
                        for (int i = 1; i < series.Length; i++)
                        {
                            strJson.Append(string.Format(",{0}", series[i].json));
                        }
                        strJson.Append("]");
                    }
                // Trace: with only title set, the builder holds {"title":{...}, and cutting the
                // comma gives {"title":{...}}. With nothing set, it holds just { and the result is
                // {}.
                if (strJson.ToString().EndsWith(",")) strJson.Remove(strJson.Length - 1, 1);
                strJson.Append("}");
                return strJson.ToString();

            }
        }
    }
    /// <summary>
    /// Chart title section. x and y are inserted raw, so they hold already-quoted JSON values; Text
    /// and SubText are plain text that the json getter escapes.
    /// </summary>
    public class Title : option_base
    {
        public Title()
        {
            x = "\"center\"";
            y = "\"top\"";
        }
        public string Text { get; set; }
        public string SubText { get; set; }
        public string x { get; set; }
        public string y { get; set; }
        public string json
        {
            get
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("{");
                // bool.ToString gives True or False, so it is lowered to the JSON literals true
                // and false.
                strJson.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                // Text and SubText are written as JSON strings; null gives an empty string.
                strJson.Append(string.Format(",\"text\":{0}", Newtonsoft.Json.JsonConvert.ToString(Text ?? "")));
                strJson.Append(string.Format(",\"subtext\":{0}", Newtonsoft.Json.JsonConvert.ToString(SubText ?? "")));
                strJson.Append(string.Format(",\"x\":{0}", x));
                strJson.Append(string.Format(",\"y\":{0}", y));
                strJson.Append("}");
                return strJson.ToString();
            }
        }
    }
    public class Toolbox : option_base
    {

        /// <summary>
        /// A new toolbox lies horizontally at the top left and gets a Feature whose four tools are
        /// all shown.
        /// </summary>
        public Toolbox()
        {
            orient = Orient.horizontal;
            showTitle = true;
            x = "\"left\"";
            y = "\"top\"";
            feature = new Feature();
        }
        public Orient orient { get; set; }
        public string x { get; set; }
        public string y { get; set; }
        public bool showTitle { get; set; }
        public Feature feature { get; set; }

        public string json
        {
            get
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("{");
                strJson.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                strJson.Append(string.Format(",\"orient\":{0}", EnumHelper.ToString(orient)));
                strJson.Append(string.Format(",\"x\":{0}", x));
                strJson.Append(string.Format(",\"y\":{0}", y));
                // showTitle is written only when it is false; when it is true, the key is left
                // out.
                if (!showTitle) strJson.Append(string.Format(",\"showTitle\":{0}", showTitle.ToString().ToLower()));
                // feature must not be null here, because its json is read directly.
                strJson.Append(string.Format(",\"feature\":{0}", feature.json));
                strJson.Append("}");
                return strJson.ToString();

            }
        }

        /// <summary>
        /// 工具栏功能
        /// </summary>
        public class Feature : option_base
        {
            /// <summary>
            /// 工具栏功能
            /// </summary>
            public Feature()
            {
                dataView = new DataView();
                magicType = new MagicType();
                restore = new Restore();
                saveAsImage = new SaveAsImage();
            }

            /// <summary>
            /// Each tool is added with a trailing comma only when its show flag is true. The last
            /// comma is cut only if some tool was written, that is, when the length is above the
            /// one character of the opening brace. With every tool hidden, the result is {}.
            /// </summary>
            public string json
            {
                get
                {
                    StringBuilder strJson = new StringBuilder();
                    strJson.Append("{");
                    if (dataView.show) strJson.Append(string.Format("\"dataView\":{0},", dataView.json));
                    if (magicType.show) strJson.Append(string.Format("\"magicType\":{0},", magicType.json));
                    if (restore.show) strJson.Append(string.Format("\"restore\":{0},", restore.json));
                    if (saveAsImage.show) strJson.Append(string.Format("\"saveAsImage\":{0},", saveAsImage.json));
                    if (strJson.Length > 1) strJson.Remove(strJson.Length - 1, 1);
                    strJson.Append("}");
                    return strJson.ToString();

                }
            }

            public DataView dataView { get; set; }
            public MagicType magicType { get; set; }
            public Restore restore { get; set; }
            public SaveAsImage saveAsImage { get; set; }

            /// <summary>
            /// 数据视图工具，可以展现当前图表所用的数据，编辑后可以动态更新
            /// </summary>
            public class DataView : option_base
            {
                /// <summary>
                /// Defaults: a read-only data view, button labels given as a JSON array, and
                /// optionToContent set to client-side function source that passes the chart series
                /// to EChart_dataView.
                /// </summary>
                public DataView()
                {
                    title = "数据视图";
                    readOnly = true;
                    lang = "[\"数据视图\", \"返回\"]";
                    optionToContent = "function(opt) { return EChart_dataView(opt.series); }";
                }
                public string title { get; set; }
                public bool readOnly { get; set; }
                public string lang { get; set; }
                /// <summary>
                ///数据视图dataView界面html内容生成器，
                ///返回一个HTML内容中的合法字符串，用于数据视图的展示
                /// </summary>
                public string optionToContent { get; set; }

                public string json
                {
                    get
                    {
                        StringBuilder strJson = new StringBuilder();
                        strJson.Append("{");
                        strJson.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                        // title is written raw, and only when it is neither empty nor the default
                        // label, so a custom title must carry its own quotes.
                        if (!(title.Equals("") || title.Equals("数据视图"))) strJson.Append(string.Format(",\"title\":{0}", title));
                        strJson.Append(string.Format(",\"readOnly\":{0}", readOnly.ToString().ToLower()));
                        if (!lang.Equals("")) strJson.Append(string.Format(",\"lang\":{0}", lang));
                        // optionToContent goes in unquoted, so its value is function source, not a
                        // JSON string.
                        if (!optionToContent.Equals("")) strJson.Append(string.Format(",\"optionToContent\":{0}", optionToContent));
                        strJson.Append("}");
                        return strJson.ToString();
                    }
                }
            }
            /// <summary>
            /// 动态类型切换，当前支持直角系下的折柱切换（"line", "bar"）和堆积切换（"stack", "tiled"）
            /// 同时支持饼图、漏斗图和力导向布局图（"pie", "funnel", "force"）之间的切换
            /// </summary>
            public class MagicType : option_base
            {
                /// <summary>
                /// Defaults to offering a switch between line and bar.
                /// </summary>
                public MagicType()
                {
                    type = new TypeItem[] { TypeItem.line, TypeItem.bar };
                }
                /// <summary>
                /// A fixed label map that covers every TypeItem; it is written whole, whichever
                /// types are enabled.
                /// </summary>
                private string title { get { return "{\"line\" : \"折线图\", \"bar\" : \"柱形图\", \"stack\" : \"堆积\", \"tiled\" : \"平铺\", \"force\" : \"力导向布局图\", \"chord\" : \"和弦图\", \"pie\" : \"饼图\", \"funnel\" : \"漏斗图\"}"; } }
                public enum TypeItem { line, bar, stack, tiled, force, chord, pie, funnel }
                public TypeItem[] type { get; set; }
                public string json
                {
                    get
                    {
                        StringBuilder strJson = new StringBuilder();
                        strJson.Append("{");
                        strJson.Append(string.Format("\"show\":{0}", show.ToString().ToLower()));
                        strJson.Append(string.Format(",\"title\":{0}", title));
                        strJson.Append(",\"type\":[");
                        // Trace: type = {line, bar} yields "type":["line","bar"]. An empty array
                        // skips the comma cut and yields "type":[].
                        foreach (TypeItem item in type)
                        {
                            strJson.Append(string.Format("{0},", EnumHelper.ToString(item)));
                        }
                        if (type.Length > 0) strJson.Remove(strJson.Length - 1, 1);
                        strJson.Append("]");
                        strJson.Append("}");
                        return strJson.ToString();
                    }
                }
            }
            /// <summary>
            /// 还原，复位原始图表
            /// </summary>
            public class Restore : option_base
            {
                public Restore()
                {
                    // Stored with its quotes, because json inserts title raw.
                    title = "\"还原\"";
                }
                public string title { get; set; }

                public string json
                {
                    get
                    {
                        // In string.Format, doubled braces are literal braces, so the output reads
                        // {"show":true,"title":...}.
                        return string.Format("{{\"show\":{0},\"title\":{1}}}", show.ToString().ToLower(), title);
                    }
                }
            }
            /// <summary>
            /// 保存为图片
            /// </summary>
            public class SaveAsImage : option_base
            {
                /// <summary>
                /// title, type and lang are kept as ready JSON text (quoted strings and an array),
                /// because json writes them unchanged.
                /// </summary>
                public SaveAsImage()
                {
                    title = "\"保存\"";
                    type = "\"png\"";
                    lang = "[\"点击保存\"]";
                }
                public string title { get; set; }
                public string type { get; set; }
                /// <summary>
                /// 保存为图片的提示文字，数组格式
                /// </summary>
                public string lang { get; set; }
                public string json
                {
                    get
                    {
                        return string.Format("{{\"show\":{0},\"title\":{1},\"type\":{2},\"lang\":{3}}}",
                            show.ToString().ToLower(), title, type, lang);
                    }
                }
            }

        }
    }
}
