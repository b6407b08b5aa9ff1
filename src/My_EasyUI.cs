/*
 * Turns page data into the option text and markup that jQuery EasyUI widgets read: toolbar
 * buttons, datagrid columns, tree nodes and edit-form inputs. Each class keeps plain properties
 * and builds its output in a Json getter. Most values are inserted without escaping, and handler,
 * editor, formatter and children go in as script or JSON text that the caller supplies. EditField
 * can be filled from a DataRow of field metadata and renders one input or select tag. Its
 * data-options depend on whether the field is editable, required, backed by a code table, and of
 * which SQL-style type.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using TORNEBEX.BLL;


namespace TORNEBEX
{
    /// <summary>
    /// EasyUI控件
    /// </summary>
    public class toolbarItem
    {
        public toolbarItem()
        {
            ItemType = toolbarItemType.button;
        }
        public toolbarItem(toolbarItemType _Type)
        {
            ItemType = _Type;
        }
        public enum toolbarItemType { button, split };
        public toolbarItemType ItemType { get; set; }
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
        public string handler { get; set; }
        /// <summary>
        /// A button becomes an object literal with single-quoted id, text and iconCls and an
        /// unquoted handler, so a handler of save gives handler:save. A split becomes the separator
        /// string '-'.
        /// </summary>
        public string Json
        {
            get
            {
                string str;
                switch (ItemType)
                {
                    case toolbarItemType.button:str = string.Format("{{id: '{0}',text: '{1}',iconCls: '{2}',handler:{3}}}", id, text, icon, handler); 
                        break;
                    default: str="'-'";
                        break;
                }
                return str;
            }
        }
    }
    /// <summary>
    /// DataGrid列
    /// </summary>
    public class DataGridColumns
    {
        public DataGridColumns()
        {
            // width is written as a bare number, so it defaults to "100"; setting it to null
            // leaves it out.
            width = "100";
        }
        public string field { get; set; }
        public string title { get; set; }
        public string width { get; set; }
        public string align { get; set; }
        public string editor { get; set; }
        public string formatter { get; set; }
        public string hidden { get; set; }
        public string Json {
            get 
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("{");
                // field and title are always written; each other setting is added only when it is
                // not null.
                strJson.Append(string.Format("field:'{0}',title:'{1}'",field,title));
                if (width!=null) strJson.Append(string.Format(",width:{0}", width));
                if (align != null) strJson.Append(string.Format(",align:'{0}'", align));
                if (editor != null) strJson.Append(string.Format(",editor:{0}", editor));
                if (formatter != null) strJson.Append(string.Format(",formatter:{0}", formatter));
                if (hidden != null) strJson.Append(string.Format(",hidden:{0}", hidden));
                strJson.Append("}");
                return strJson.ToString();
            }
        }
    }
    /// <summary>
    /// 树形节点
    /// </summary>
    public class TreeNode
    {
        public TreeNode(string id, string text)
        {
            this.id = id;
            this.text = text;
            // New nodes start closed and unchecked.
            state = NodeState.closed;
            Checked = false;
        }
        public string id { get; set; }
        public string text { get; set; }
        public enum NodeState { open, closed }
        public NodeState state { get; set; }
        public bool Checked { get; set; }
        public string children { get; set; }
        public string iconCls { get; set; }
        public string attributes { get; set; }
        public string Json 
        {
            get 
            {
                StringBuilder strJson = new StringBuilder();
                strJson.Append("{");
                // id and text go through JsonConvert.ToString, which quotes and escapes them.
                strJson.Append(string.Format("\"id\":{0},\"text\":{1}", Newtonsoft.Json.JsonConvert.ToString(id), Newtonsoft.Json.JsonConvert.ToString(text)));
                // closed is written only for nodes with children, so a leaf never shows as
                // expandable. children holds ready JSON array text.
                if (state == NodeState.closed && children != null) strJson.Append(",\"state\":\"closed\"");
                if (Checked) strJson.Append(",\"checked\":true");
                if (iconCls != null) strJson.Append(string.Format(",\"iconCls\":\"{0}\"",iconCls));
                if (attributes != null) strJson.Append(string.Format(",\"attributes\":\"{0}\"", attributes));
                if (children != null) strJson.Append(string.Format(",\"children\":{0}", children));
                strJson.Append("}");
                return strJson.ToString();
            }
        }
    }
    /// <summary>
    /// 编辑(新增、修改)页数据项
    /// </summary>
    public class EditField
    {
        public EditField(){
            Style = "width:300px;height:24px";
        }
        /// <summary>
        /// Reads one metadata row. FieldLen and FieldDec stay 0 when the cell is empty or not a
        /// number, and the wider 380px style replaces the default 300px.
        /// </summary>
        public EditField(DataRow rowItem) 
        {
            this.FieldName = rowItem["FieldName"].ToString();
            this.Description = rowItem["Description"].ToString();
            this.FieldType = rowItem["FieldType"].ToString();
            int i;
            if (int.TryParse(rowItem["FieldLen"].ToString(), out i)) this.FieldLen = i;
            if (int.TryParse(rowItem["FieldDec"].ToString(), out i)) this.FieldDec = i;
            this.CodeId = rowItem["CodeId"].ToString();
            this.CodeMulti = BLL.Common.ObjectToBool(rowItem["CodeMulti"]);
            this.Required = BLL.Common.ObjectToBool(rowItem["Required"]);
            this.Validator = rowItem["Validator"].ToString();
            Style = "width:380px;height:24px";
        }
        public string FieldName { get; set; }
        public string Description { get; set; }
        public string FieldType { get; set; }
        public int FieldLen { get; set; }
        public int FieldDec { get; set; }
        public string CodeId { get; set; }
        public bool CodeMulti { get; set; }
        /// <summary>
        /// Neither constructor sets Modify, so it starts false, which renders the field disabled.
        /// </summary>
        public bool Modify { get; set; }
        public bool Required { get; set; }
        public string Validator { get; set; }
        public string Explain { get; set; }
        public string Style { get; set; }
        public string Json 
        {
            get 
            {
                string _type="input",_class="easyui-textbox",_loptions="",_options="";
                if (Modify)
                {
                    // Options are joined with commas: when required:true is present, each later
                    // piece starts with a comma; otherwise it starts bare.
                    _options = Required ? "required:true" : "";
                    if (!string.IsNullOrEmpty(CodeId))
                    {
                        _type = "select";
                        _class = "easyui-combotree";
                        // A field backed by a code table becomes a combotree that posts to
                        // LoadData.ashx for the code list with this CodeId.
                        _options += string.Format("{0}url:'/Base/LoadData.ashx?type=getcode&codeid={1}',method:'post'", Required?",":"", CodeId);
                        if (CodeMulti) _options += string.Format(",multiple:true,cascadeCheck:false");
                    }
                    else {
                        // Any other type keeps a plain textbox with only the required option.
                        switch (FieldType.ToUpper())
                        {
                            case "VARCHAR":
                            // Trace: NVARCHAR with FieldLen 50, Required set and no Validator
                            // gives required:true,validType:'length[1,50]'. A Validator is added
                            // as a second rule in an array.
                            case "NVARCHAR": _loptions = Validator == "" ?
                                string.Format("validType:'length[{0},{1}]'", Required ? "1" : "0", FieldLen.ToString()) :
                                string.Format("validType:['length[{0},{1}]',{2}]", Required ? "1" : "0", FieldLen.ToString(), Validator);
                                _options += string.Format("{0}{1}", Required ? "," : "", _loptions); break;
                            case "INT": _class = "easyui-numberbox"; _options += string.Format("{0}validType:'length[{1},{2}]',precision:0", Required ? "," : "", Required ? "1" : "0", FieldLen.ToString()); break;
                            // NUMERIC uses FieldDec as the number of decimal places; INT fixes it
                            // at 0.
                            case "NUMERIC": _class = "easyui-numberbox"; _options += string.Format("{0}validType:'length[{1},{2}]',precision:{3}", Required ? "," : "", Required ? "1" : "0", FieldLen.ToString(), FieldDec.ToString()); break;
                            case "DATE": _class = "easyui-datebox"; _options += string.Format("{0}editable:false,validType:'dateCheck'", Required ? "," : ""); break;
                            case "DATETIME": _class = "easyui-datetimebox"; _options += string.Format("{0}editable:false,validType:'datetimeCheck'", Required ? "," : ""); break;
                            case "DATETEXT": _options += string.Format("{0}validType:'dateCheck'", Required ? "," : ""); break;
                            case "DATETIMETEXT": _options += string.Format("{0}validType:'datetimeCheck'", Required ? "," : ""); break;
                            // TEXT becomes a multiline textbox and takes a fixed 100% by 120px
                            // style, replacing Style.
                            case "TEXT": _options += string.Format("{0}multiline:true,", Required ? "," : ""); Style = "width:100%;height:120px;"; break;
                            // VARBINARY replaces the options built so far with a file prompt, so
                            // required is not kept.
                            case "VARBINARY": _class = "easyui-filebox"; _options = "{prompt:'选择文件...'}"; break;
                        }
                    }
                }
                else { _options = "disabled:true"; }
                // data-options sits inside double quotes, which is why every option uses
                // single-quoted strings. Example: <input id="Name" name="Name"
                // class="easyui-textbox" data-options="disabled:true"
                // style="width:380px;height:24px" />.
                string strJson = string.Format("<{0} id=\"{1}\" name=\"{1}\" class=\"{2}\" data-options=\"{3}\" style=\"{4}\" />", _type, FieldName, _class, _options, Style);
                return strJson;
            }
        }
    }

}
