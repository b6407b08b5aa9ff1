/*
 * Menu tree node that serializes itself and its children. Children are added only through
 * appendChildren and kept in insertion order. json writes the node's fields and calls json on each
 * child, so the whole subtree comes out in one depth-first pass.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace TORNEBEX
{
    /// <summary>
    /// 菜单项，可输出为JSON
    /// </summary>
    public class cls_Menus
    {
        public cls_Menus()
        {
            id = "";
            title = "";
            path = "";
            level = 0;
            icon = "";
        }
        public cls_Menus(string id,string title,string path,int level,string icon)
        {
            this.id = id;
            this.title = title;
            this.path = path;
            this.level = level;
            this.icon = icon;
        }

        public string id{ get; set; }
        public string title{ get; set; }
        public string path{ get; set; }
        public int level{ get; set; }
        public string icon{ get; set; }
        private List<cls_Menus> children = new List<cls_Menus>();
        /// <summary>
        /// Trace: a node with no children yields "children":[]. With two children, the first is
        /// written bare and the second after a comma; the builder knows a child came before when it
        /// holds more than the opening bracket.
        /// </summary>
        public string json {
            get
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("[");
                foreach (cls_Menus item in children)
                {
                    if (strJson.Length > 1)
                    {
                        strJson.Append("," + item.json);
                    }
                    else
                    {
                        strJson.Append(item.json);
                    }
                }
                strJson.Append("]");
                StringBuilder sb = new StringBuilder();
                // Values are written as JSON strings, so quotes or backslashes in them are escaped.
                sb.AppendFormat("{{\"id\":{0}", JsonConvert.ToString(id));
                sb.AppendFormat(",\"title\":{0}", JsonConvert.ToString(title));
                sb.AppendFormat(",\"path\":{0}", JsonConvert.ToString(path));
                // level is written as a quoted string, so 2 becomes "2", not a number.
                sb.AppendFormat(",\"level\":\"{0}\"", level);
                sb.AppendFormat(",\"icon\":{0}", JsonConvert.ToString(icon));
                sb.AppendFormat(",\"children\":{0}}}",strJson.ToString());
                return sb.ToString();
            }
        }
        public void appendChildren(cls_Menus item)
        {
            children.Add(item);
        }
    }
}
