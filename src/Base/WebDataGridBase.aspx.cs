/*
 * Base page for data-grid screens. Page_Load copies the query string into a dictionary and loads
 * grid options for the function id. The protected properties then read individual parameters, each
 * with a fixed default. Where needed, they query BLL.sysFunction and BLL.sysTable for the toolbar,
 * columns and table name. PageTitle reads the options loaded in Page_Load, so it is valid only
 * after that handler has run.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using DBHelper;
using TORNEBEX.BLL;

namespace TORNEBEX.Base
{
    public class WebDataGridBase :System.Web.UI.Page
    {

        /// <summary>
        /// The dictionary uses the default case-sensitive comparer, so "funid" does not match
        /// "FunId", unlike Request.QueryString.
        /// </summary>
        private Dictionary<string, string> m_PagePara = new Dictionary<string, string>();
        /// <summary>
        /// Page_Load replaces this empty dictionary with the options returned for FuncId.
        /// </summary>
        private Dictionary<string,string> m_PageOptions = new Dictionary<string,string>();
        protected void Page_Load(object sender, EventArgs e)
        {
            foreach (string k in Request.QueryString.AllKeys)
            {
                // QueryString merges repeated keys into one comma-joined value, e.g. "a=1&a=2"
                // gives "1,2", so Add sees each key once.
                m_PagePara.Add(k, Request.QueryString[k]);
            }

            BLL.sysFunction fun = new BLL.sysFunction();
            m_PageOptions = fun.getGridOptions(FuncId);
        }

        /// <summary>
        /// 功能编号
        /// </summary>
        protected string FuncId
        {
            get
            {
                // Without a FunId parameter the fixed function id "010010" is used.
                if (m_PagePara.ContainsKey("FunId"))
                    return m_PagePara["FunId"];
                else
                    return "010010";
            }
        }


        /// <summary>
        /// 工具栏
        /// </summary>
        protected string DataGridToolBar
        {
            get
            {
                BLL.sysFunction fun = new BLL.sysFunction();
                // The toolbar is built for the current user's name, so the result can differ
                // between users for the same function.
                if (m_PagePara.ContainsKey("FunId"))
                    return fun.getToolbarString(m_PagePara["FunId"], User.Identity.Name);
                else
                    return fun.getToolbarString("010010", User.Identity.Name);
            }
        }

        protected string PageTitle
        {
            get
            {
                if (m_PagePara.ContainsKey("PageTitle"))
                    return m_PagePara["PageTitle"];
                else
                    return m_PageOptions["funname"];
            }
        }

        protected string CollectTitle
        {
            get
            {
                BLL.sysTable tab = new BLL.sysTable();
                // The result is identical to DataGridColumns for the same CollectId.
                if (m_PagePara.ContainsKey("CollectId"))
                    return tab.JsonDataGridColumns(m_PagePara["CollectId"]);
                else
                    return tab.JsonDataGridColumns("T_BD_BuildBaseInfo");
            }
        }

        /// <summary>
        /// jsonString 格式的栏目
        /// </summary>
        protected string DataGridColumns
        {
            get
            {
                BLL.sysTable tab = new BLL.sysTable();
                if (m_PagePara.ContainsKey("CollectId"))
                    return tab.JsonDataGridColumns(m_PagePara["CollectId"]);
                else
                    return tab.JsonDataGridColumns("T_BD_BuildBaseInfo");
            }
        }

        /// <summary>
        /// 数据表名
        /// </summary>
        protected string DataGridTable
        {
            get
            {
                // Without FunId the table name falls back to the default table directly, without a
                // lookup.
                if (m_PagePara.ContainsKey("FunId"))
                {
                    sysFunction fun = new sysFunction();
                    return fun.getFunTable(m_PagePara["FunId"]);
                }
                else
                    return "T_BD_BuildBaseInfo";
            }
        }

        protected string DataGridOrder
        {
            get
            {
                if (m_PagePara.ContainsKey("DataGridOrder"))
                    return m_PagePara["DataGridOrder"];
                else
                    return "";
            }
        }
        /// <summary>
        /// 参数条件中的CodeId
        /// </summary>
        protected string parentCodeId
        {
            get
            {
                if (m_PagePara.ContainsKey("parentCodeId"))
                    return m_PagePara["parentCodeId"];
                else
                    return "T_BD";
            }
        }

        protected string CodeExpandAll
        {
            get
            {
                if (m_PagePara.ContainsKey("ExpandAll"))
                    return m_PagePara["ExpandAll"].ToLower();
                else
                    return "true";
            }
        }
        /// <summary>
        /// 参数条件中的 treeNodeId
        /// </summary>
        protected string treeNodeId
        {
            get
            {
                if (m_PagePara.ContainsKey("treeNodeId"))
                    return m_PagePara["treeNodeId"];
                else
                    return "-1";
            }
        }
        protected string text { get; set; }
    }
}
