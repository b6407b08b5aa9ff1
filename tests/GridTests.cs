/*
 * Exercises the grid back end as user "1" and as Site.Guest, run through Site. LoadData answers
 * page options, page data, edit forms, code trees and themes. SaveData handles form saves, row
 * removal, sorting, column display and password reset. Answers are compared as text or parsed
 * JSON, and the database is read back with Site.Sql. The tests share one database, so each one
 * adds rows under its own names through NewBuilding, puts changed settings back in a finally
 * block, or compares against counts read at run time.
 */
using System.Linq;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using TORNEBEX.Base;
using TORNEBEX.BLL;
using Xunit;

namespace TORNEBEX.Tests
{
    public class GridTests
    {
        /// <summary>
        /// SaveData's answer when the user lacks the right for the requested change.
        /// </summary>
        private const string Refused = "非法调用，不允许提交";

        /// <summary>
        /// Runs LoadData with the query string as the given user, user 1 by default, and gives the
        /// response text.
        /// </summary>
        private static string Load(string query, string uid = "1")
        {
            return Site.Run(new LoadData(), "Base/LoadData.ashx", query, uid);
        }

        /// <summary>
        /// Runs SaveData the same way; post is the form body, or null for none.
        /// </summary>
        private static string Save(string query, string post = null, string uid = "1")
        {
            return Site.Run(new SaveData(), "Base/SaveData.ashx", query, uid, post);
        }

        /// <summary>
        /// Adds a building with the given OrderId and gives its Id. The Id is looked up by name, so
        /// each caller needs a name no other row has.
        /// </summary>
        private static string NewBuilding(string name, int orderId)
        {
            Site.Sql("INSERT INTO T_BD_BuildBaseInfo (OrderId, F_BuildName) VALUES (@o, @n)", new MySqlParameter("o", orderId), new MySqlParameter("n", name));
            return Site.Sql("SELECT Id FROM T_BD_BuildBaseInfo WHERE F_BuildName=@n", new MySqlParameter("n", name));
        }

        [Fact]
        public void GridPageShowsTitleToolbarAndColumns()
        {
            // FunId picks the function and CollectId the grid's table; the page's title, table,
            // toolbar and columns are then read from its members by name.
            Site.Call call = Site.Open("Base/WebDataGridBase.aspx", "FunId=900010&CollectId=user_Main", "1");
            WebDataGridBase page = new WebDataGridBase();
            page.ProcessRequest(call.Context);
            Assert.Equal("用户管理", Site.Member(page, "PageTitle"));
            Assert.Equal("user_Main", Site.Member(page, "DataGridTable"));
            Assert.Contains("{id: 'btnIniPwd',text: '密码初始化',iconCls: 'icon-reload',handler: inipwd}", (string)Site.Member(page, "DataGridToolBar"));
            Assert.StartsWith("[[{field:'id',title:'id',hidden:true},{field:'UserId',title:'登录名',width:100}", (string)Site.Member(page, "DataGridColumns"));

            // With no query the page falls back to the building grid.
            call = Site.Open("Base/WebDataGridBase.aspx", "", "1");
            page = new WebDataGridBase();
            page.ProcessRequest(call.Context);
            Assert.Equal("建筑基本信息", Site.Member(page, "PageTitle"));
            Assert.Equal("T_BD_BuildBaseInfo", Site.Member(page, "DataGridTable"));
            Assert.Contains("handler: moveDown", (string)Site.Member(page, "DataGridToolBar"));

            sysTable table = new sysTable();
            Assert.Equal("建筑基本信息", table.GetCollectDescription("T_BD_BuildBaseInfo"));
            // TableALLColumns lists the table's fields in their defined order.
            Assert.Equal(new[] { "F_BuildName", "F_BuildType", "F_Floors", "F_Area" }, table.TableALLColumns("T_BD_BuildBaseInfo").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["FieldName"]));
        }

        [Fact]
        public void PageOptionsGiveTheRoleItsRights()
        {
            // User 1 gets the full toolbar and rightNum 15. For the same function the guest's
            // toolbar holds only the append button, and its rightNum is 1.
            string options = Load("type=pageoptions&funcid=010010");
            Assert.StartsWith("{'toolbar':[{id: 'btnAppend',text: '新增',iconCls: 'icon-add',handler: append}", options);
            Assert.Contains("'columns':[[{field:'id',title:'id',hidden:true},{field:'F_BuildName',title:'建筑名称'", options);
            Assert.EndsWith("'gridtype':10,'rightNum':15}", options);
            Assert.StartsWith("{'toolbar':[{id: 'btnAppend',text: '新增',iconCls: 'icon-add',handler: append}],'columns'", Load("type=pageoptions&funcid=010010", Site.Guest));
            Assert.EndsWith("'gridtype':10,'rightNum':1}", Load("type=pageoptions&funcid=010010", Site.Guest));
            // For a function the guest has no right to, the answer is script that sends the
            // browser to the no-access page.
            Assert.Equal("location.href = '/NoAccess.html'", Load("type=pageoptions&funcid=900010", Site.Guest));
        }

        [Fact]
        public void PageDataReadsRowsWithCodeDescriptions()
        {
            // pagedata gives the total count and one page of rows; code fields are shown by their
            // description and decimals with two places.
            JObject page = JObject.Parse(Load("type=pagedata&funcid=010010&pid=&order=&pageNumber=0&pageSize=10"));
            Assert.Equal(Site.Sql("SELECT COUNT(*) FROM T_BD_BuildBaseInfo"), (string)page["total"]);
            JToken office = page["data"].Single(r => (string)r["F_BuildName"] == "综合办公楼");
            Assert.Equal("办公建筑", (string)office["F_BuildType"]);
            Assert.Equal("15800.50", (string)office["F_Area"]);

            // order is a column and a direction, URL-encoded; F_Floors desc puts the highest floor
            // count first.
            JArray byFloors = (JArray)JObject.Parse(Load("type=pagedata&funcid=010010&pid=&order=F_Floors%20desc&pageNumber=0&pageSize=10"))["data"];
            Assert.Equal(Site.Sql("SELECT MAX(F_Floors) FROM T_BD_BuildBaseInfo"), (string)byFloors[0]["F_Floors"]);

            // type=data returns the stored codes, here 0101, not their descriptions.
            JArray table = JArray.Parse(Load("type=data&table=T_BD_BuildBaseInfo&funcid=010010", Site.Guest));
            Assert.Equal("0101", (string)table.Single(r => (string)r["F_BuildName"] == "综合办公楼")["F_BuildType"]);
            // The guest can't read user_Main under either function, and without a funcid even user
            // 1 is refused.
            Assert.Equal("{\"success\":false}", Load("type=data&table=user_Main&funcid=010010", Site.Guest));
            Assert.Equal("{\"success\":false}", Load("type=data&table=user_Main&funcid=900010", Site.Guest));
            Assert.Equal("{\"success\":false}", Load("type=data&table=T_BD_BuildBaseInfo"));
            // The filter is an SQL condition on the table, which is aliased a.
            Assert.Equal(Site.Sql("SELECT COUNT(*) FROM T_BD_BuildBaseInfo WHERE F_Floors>5"), new sysTable().TableData("1", "T_BD_BuildBaseInfo", "a.F_Floors>5").Rows.Count.ToString());

            // Paged data for a function without the right redirects to the warning page, not the
            // no-access page.
            Assert.Equal("location.href = '/Warning.html'", Load("type=pagedata&funcid=900010&pid=&order=&pageNumber=0&pageSize=10", Site.Guest));
        }

        [Fact]
        public void PageDataOrderMustNameAColumn()
        {
            // PageData is called directly here, so a request context for user 1 is set up first.
            Site.Open("Base/LoadData.ashx", "", "1");
            sysTable table = new sysTable();
            int total;
            // order must name a column of the table, optionally followed by a direction. An
            // unknown column, appended SQL or any other word gives null, and so does an unknown
            // table.
            Assert.Null(table.PageData("T_BD_BuildBaseInfo", "", "F_Nothing", 0, 10, out total));
            Assert.Null(table.PageData("T_BD_BuildBaseInfo", "", "F_Floors; drop table user_Main", 0, 10, out total));
            Assert.Null(table.PageData("T_BD_BuildBaseInfo", "", "F_Floors sideways", 0, 10, out total));
            Assert.Null(table.PageData("No_Such_Table", "", "", 0, 10, out total));
            // A column qualified by its table name is accepted, and so are several sort keys
            // separated by commas.
            Assert.Equal(3, table.PageData("T_Org", "", "T_Org.F_OrgCode desc, Id", 0, 10, out total).Columns.Count);
        }

        [Fact]
        public void GridTypesFilterByParent()
        {
            // The organisation grid read as a detail grid (30) and as another type, its parent field being OrderId.
            Site.Sql("UPDATE sys_Collect SET parentField='OrderId' WHERE CollectId='T_Org'");
            try
            {
                // Grid type 30 shows only the rows whose parent field equals pid: OrderId 2 holds
                // one organisation.
                Site.Sql("UPDATE sys_Function SET GridType=30 WHERE FunId='900030'");
                JObject detail = JObject.Parse(Load("type=pagedata&funcid=900030&pid=2&order=&pageNumber=0&pageSize=10"));
                Assert.Equal("技术部", (string)detail["data"].Single()["F_OrgName"]);

                // Under another grid type pid still filters when it is given, and an empty pid
                // gives both rows.
                Site.Sql("UPDATE sys_Function SET GridType=99 WHERE FunId='900030'");
                Assert.Equal("总公司", (string)JObject.Parse(Load("type=pagedata&funcid=900030&pid=1&order=&pageNumber=0&pageSize=10"))["data"].Single()["F_OrgName"]);
                Assert.Equal(2, JObject.Parse(Load("type=pagedata&funcid=900030&pid=&order=&pageNumber=0&pageSize=10"))["data"].Count());
            }
            finally
            {
                // Both settings go back to what the other tests expect, whether or not the asserts
                // passed.
                Site.Sql("UPDATE sys_Function SET GridType=10 WHERE FunId='900030'");
                Site.Sql("UPDATE sys_Collect SET parentField=NULL WHERE CollectId='T_Org'");
            }
        }

        [Fact]
        public void EditFormByRights()
        {
            // The append form marks required fields and length bounds, and code fields load their
            // tree from getcode; a new row has no data to edit.
            JObject append = JObject.Parse(Load("type=editform&funcid=010010&edittype=append&id=-1", Site.Guest));
            Assert.Contains("<input id=\"F_BuildName\" name=\"F_BuildName\" class=\"easyui-textbox\" data-options=\"required:true,validType:'length[1,100]'\"", (string)append["formstring"]);
            Assert.Contains("<select id=\"F_BuildType\" name=\"F_BuildType\" class=\"easyui-combotree\" data-options=\"url:'/Base/LoadData.ashx?type=getcode&codeid=JZLX',method:'post'\"", (string)append["formstring"]);
            Assert.Null(append["editdata"]);

            // editdata is JSON text inside the answer, so it is parsed a second time.
            JObject update = JObject.Parse(Load("type=editform&funcid=010010&edittype=update&id=1"));
            Assert.Equal("综合办公楼", (string)JObject.Parse((string)update["editdata"])["F_BuildName"]);
            // The guest may append a row but may not open one for update.
            Assert.Equal("{\"success\":false}", Load("type=editform&funcid=010010&edittype=update&id=1", Site.Guest));

            // The login name can be given to a new user and not changed afterwards.
            Assert.Contains("id=\"UserId\" name=\"UserId\" class=\"easyui-textbox\" data-options=\"required:true", (string)JObject.Parse(Load("type=editform&funcid=900010&edittype=append&id=-1"))["formstring"]);
            JObject user = JObject.Parse(Load("type=editform&funcid=900010&edittype=update&id=1"));
            Assert.Contains("id=\"UserId\" name=\"UserId\" class=\"easyui-textbox\" data-options=\"disabled:true\"", (string)user["formstring"]);
            // The role form lists RoleFunc as a field that takes several codes.
            Assert.Equal("[{\"field\":\"RoleFunc\"}]", (string)JObject.Parse(Load("type=editform&funcid=900020&edittype=append&id=-1"))["multicodefields"]);
        }

        [Fact]
        public void EditFieldKinds()
        {
            // Builds a field-definition row with the columns EditField reads. The field function
            // makes one with FieldDec 2 and Modify on, and gives its HTML.
            System.Data.DataTable items = new System.Data.DataTable();
            foreach (string c in new[] { "FieldName", "Description", "FieldType", "FieldLen", "FieldDec", "CodeId", "CodeMulti", "Required", "Validator" })
                items.Columns.Add(c, c == "CodeMulti" || c == "Required" ? typeof(bool) : typeof(string));
            System.Func<string, string, string, bool, bool, string> field = (type, len, code, multi, required) =>
                new EditField(items.Rows.Add("F", "F", type, len, "2", code, multi, required, "")) { Modify = true }.Json;
            // Length bounds start at 1 when the field is required and at 0 when it is not: VARCHAR
            // 20 gives length[0,20], a required INT 4 gives length[1,4].
            Assert.Contains("class=\"easyui-textbox\" data-options=\"validType:'length[0,20]'\"", field("VARCHAR", "20", "", false, false));
            // INT gets precision 0 even with FieldDec 2, while NUMERIC below takes FieldDec as its
            // precision.
            Assert.Contains("class=\"easyui-numberbox\" data-options=\"required:true,validType:'length[1,4]',precision:0\"", field("INT", "4", "", false, true));
            Assert.Contains("data-options=\"validType:'length[0,12]',precision:2\"", field("NUMERIC", "12", "", false, false));
            Assert.Contains("class=\"easyui-datebox\" data-options=\"editable:false,validType:'dateCheck'\"", field("DATE", "", "", false, false));
            Assert.Contains("style=\"width:100%;height:120px;\"", field("TEXT", "", "", false, false));
            // A code field that takes several codes becomes a combotree with multiple choice and
            // no cascading checks.
            Assert.Contains("<select id=\"F\" name=\"F\" class=\"easyui-combotree\" data-options=\"required:true,url:'/Base/LoadData.ashx?type=getcode&codeid=K',method:'post',multiple:true,cascadeCheck:false\"", field("INT", "4", "K", true, true));
            // Without Modify the field is shown disabled.
            Assert.Contains("data-options=\"disabled:true\"", new EditField(items.Rows.Add("F", "F", "INT", "4", "0", "K", false, true, "")).Json);
        }

        [Fact]
        public void FormSaveAppendsAndUpdates()
        {
            // The guest may append; the new row is then looked up by its name.
            Assert.Equal("success", Save("type=form_save&funcid=010010&edittype=append&id=-1", "F_BuildName=测试楼&F_BuildType=02&F_Floors=2&F_Area=10.5", Site.Guest));
            string id = Site.Sql("SELECT Id FROM T_BD_BuildBaseInfo WHERE F_BuildName='测试楼'");
            // The new row gets the table's highest OrderId, so it sorts last.
            Assert.Equal(Site.Sql("SELECT MAX(OrderId) FROM T_BD_BuildBaseInfo"), Site.Sql("SELECT OrderId FROM T_BD_BuildBaseInfo WHERE Id=" + id));
            // F_Area 10.5 is stored with two decimals.
            Assert.Equal("10.50", Site.Sql("SELECT F_Area FROM T_BD_BuildBaseInfo WHERE Id=" + id));

            Assert.Equal(Refused, Save("type=form_save&funcid=010010&edittype=update&id=" + id, "F_BuildName=改名&F_Floors=5", Site.Guest));
            // An empty F_Area is stored as NULL, which IFNULL turns into empty text.
            Assert.Equal("success", Save("type=form_save&funcid=010010&edittype=update&id=" + id, "F_BuildName=测试楼二&F_BuildType=0101&F_Floors=5&F_Area="));
            Assert.Equal("测试楼二|5|", Site.Sql("SELECT CONCAT_WS('|', F_BuildName, F_Floors, IFNULL(F_Area, '')) FROM T_BD_BuildBaseInfo WHERE Id=" + id));

            // A new user gets password 123456; a login name that exists is refused.
            Assert.Equal("success", Save("type=form_save&funcid=900010&edittype=append&id=-1", "UserId=lisi&UserName=李四&RoleId=2"));
            // A new user's stored password is PasswordFromString of 123456, and that password
            // validates.
            Assert.Equal(BLL.Common.PasswordFromString("123456"), Site.Sql("SELECT pwd FROM user_Main WHERE UserId='lisi'"));
            Assert.True(new UserInfo("lisi", "123456").sys_Validate);
            // Login names are unique: a second lisi is refused.
            Assert.Equal("登录名【lisi】已存在", Save("type=form_save&funcid=900010&edittype=append&id=-1", "UserId=lisi&UserName=李四二&RoleId=2"));

            // A role's functions are saved in ",id,id," form.
            Assert.Equal("success", Save("type=form_save&funcid=900020&edittype=append&id=-1", "RoleName=查询员&RoleFunc=010,010010"));
            // The posted list 010,010010 is stored with a comma added at each end.
            Assert.Equal(",010,010010,", Site.Sql("SELECT RoleFunc FROM user_Role WHERE RoleName='查询员'"));
        }

        [Fact]
        public void RemoveRow()
        {
            // Uses a row of its own, with OrderId 90, so no shared row is removed.
            string id = NewBuilding("待删除", 90);
            Assert.Equal(Refused, Save("type=datagrid_remove&funcid=010010&id=" + id, null, Site.Guest));
            // This answer uses the key succeed, not success.
            Assert.Equal("{\"succeed\":true,\"info\":\"\"}", Save("type=datagrid_remove&funcid=010010&id=" + id));
            Assert.Equal("0", Site.Sql("SELECT COUNT(*) FROM T_BD_BuildBaseInfo WHERE Id=" + id));
        }

        [Fact]
        public void SortSwapsTwoRows()
        {
            // The swap exchanges the OrderIds 91 and 92.
            string first = NewBuilding("排序一", 91), second = NewBuilding("排序二", 92);
            string query = "type=datagrid_sort&funcid=010010&table=T_BD_BuildBaseInfo&id1=" + first + "&id2=" + second;
            Assert.Equal(Refused, Save(query, null, Site.Guest));
            Assert.Equal("true", Save(query));
            Assert.Equal("92", Site.Sql("SELECT OrderId FROM T_BD_BuildBaseInfo WHERE Id=" + first));
            Assert.Equal("91", Site.Sql("SELECT OrderId FROM T_BD_BuildBaseInfo WHERE Id=" + second));
            // A second id of 0 or an unknown table gives false.
            Assert.False(new sysTable().SortSwap("T_BD_BuildBaseInfo", int.Parse(first), 0));
            Assert.False(new sysTable().SortSwap("No_Such_Table", int.Parse(first), int.Parse(second)));
        }

        [Fact]
        public void DisplayIsStoredForTheUser()
        {
            // The display setting is kept per user in user_Item; parentId 1 is user 1.
            const string stored = "SELECT DataGridVisible FROM user_Item WHERE parentId=1 AND CollectId='T_BD_BuildBaseInfo' AND FieldName='F_Floors'";
            const string column = "{field:'F_Floors',title:'楼层数',width:100,editor:{type:'numberbox',options:{precision:0}} ";
            // Hiding F_Floors stores False and adds hidden:true to user 1's column; the guest's
            // column stays as it was.
            Assert.Equal("true", Save("type=datagrid_display&collectid=T_BD_BuildBaseInfo&fieldname=F_Floors&state=hide"));
            Assert.Equal("False", Site.Sql(stored));
            Assert.Contains(column + ",hidden:true}", Load("type=pageoptions&funcid=010010"));
            Assert.Contains(column + "}", Load("type=pageoptions&funcid=010010", Site.Guest));
            Assert.Equal("true", Save("type=datagrid_display&collectid=T_BD_BuildBaseInfo&fieldname=F_Floors&state=show"));
            Assert.Equal("True", Site.Sql(stored));
            Assert.Contains(column + "}", Load("type=pageoptions&funcid=010010"));
            // Without a state the answer is false.
            Assert.Equal("false", Save("type=datagrid_display&collectid=T_BD_BuildBaseInfo&fieldname=F_Floors"));
        }

        [Fact]
        public void ResetPasswordTo123456()
        {
            // The password is set to another value first, so the reset can be seen.
            Site.Sql("UPDATE user_Main SET pwd='x' WHERE Id=2");
            Assert.Equal(Refused, Save("type=datagrid_inipwd&id=2", null, Site.Guest));
            Assert.Equal("{\"succeed\":true,\"info\":\"密码初始化为：123456\"}", Save("type=datagrid_inipwd&id=2"));
            Assert.Equal(BLL.Common.PasswordFromString("123456"), Site.Sql("SELECT pwd FROM user_Main WHERE Id=2"));
        }

        [Fact]
        public void CodeListsAsTrees()
        {
            // Codes are nested by prefix, with 0101 and 0102 under 01; a node that has children
            // starts closed.
            Assert.Equal("[{\"id\":\"01\",\"text\":\"公共建筑\",\"state\":\"closed\",\"children\":[{\"id\":\"0101\",\"text\":\"办公建筑\"},{\"id\":\"0102\",\"text\":\"商场建筑\"}]},{\"id\":\"02\",\"text\":\"居住建筑\"}]",
                Load("type=getcode&codeid=JZLX"));
            // type=code marks the given code as checked and leaves the nodes open.
            Assert.Equal("[{\"id\":\"01\",\"text\":\"公共建筑\",\"children\":[{\"id\":\"0101\",\"text\":\"办公建筑\",\"checked\":true},{\"id\":\"0102\",\"text\":\"商场建筑\"}]},{\"id\":\"02\",\"text\":\"居住建筑\"}]",
                Load("type=code&codeid=JZLX&code=0101"));
            // codenone=true puts an entry with id -1 before the codes; YHJS lists the roles by id.
            Assert.StartsWith("[{\"id\":\"-1\",\"text\":\"全部\"},{\"id\":\"1\",\"text\":\"系统管理员\"},{\"id\":\"2\",\"text\":\"录入员\"}", Load("type=getcode&codeid=YHJS&codenone=true"));
            Assert.Contains("{\"id\":\"2\",\"text\":\"录入员\"}", Load("type=getcode&codeid=USER"));
            // The function tree has 010 and 900 at its top level, and the last grandchild under
            // 900 is 900010070.
            JArray functions = JArray.Parse(Load("type=getcode&codeid=SYS_FUNCTION"));
            Assert.Equal(new[] { "010", "900" }, functions.Select(f => (string)f["id"]));
            Assert.Equal("900010070", (string)functions[1]["children"][0]["children"].Last["id"]);
            // codeHandler with codenone=false gives the same answer as getcode.
            Assert.Equal(Load("type=getcode&codeid=JZLX"), Site.Run(new Utility.codeHandler(), "Utility/codeHandler.ashx", "codeid=JZLX&codenone=false"));
        }

        [Fact]
        public void ThemeAndThemeList()
        {
            // Each user has their own theme: default for user 1, gray for the guest.
            Assert.Equal("themes/default/easyui.css", Load("type=theme"));
            Assert.Equal("themes/gray/easyui.css", Load("type=theme", Site.Guest));
            JArray themes = JArray.Parse(Load("type=themelist"));
            // themelist marks the current user's theme as selected.
            Assert.Equal("default|true,gray|", string.Join(",", themes.Select(t => t["Theme"] + "|" + t["selected"])));
        }

        [Fact]
        public void OrgManageGridLoadsByScript()
        {
            // The organisation grid's options and data come through the same handlers as the other
            // grids.
            string options = Load("type=pageoptions&funcid=900030");
            Assert.Contains("{field:'F_OrgName',title:'机构名称',width:100}", options);
            Assert.Contains("handler: moveUp", options);
            Assert.Contains("总公司", Load("type=pagedata&funcid=900030&pid=&order=&pageNumber=0&pageSize=10"));
        }
    }
}
