/*
 * Runs the login page, the captcha handler and the main page in this process through Site, and
 * checks the hex and short-date helpers and the menu builder against the test database. LoginPage
 * opens an anonymous request, puts a captcha answer in the session, gives the page its controls by
 * reflection, runs the page and then its sign-in click handler. Tests then read the failure label,
 * the session or the redirect. Site.Open replaces HttpContext.Current on each call, so reads of it
 * after LoginPage see that last request.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;
using TORNEBEX.BLL;
using Xunit;

namespace TORNEBEX.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// A null sessionCode leaves no captcha answer in the session, as when the image was never
        /// loaded.
        /// </summary>
        private static Login LoginPage(string query, string user, string pwd, string code, string sessionCode)
        {
            Site.Call call = Site.Open("Login.aspx", query, "");
            call.Context.Session["ValidateCode"] = sessionCode;
            Login page = new Login();
            // The page's control fields are normally built from its markup, so the test puts bare
            // controls in their place before the page runs.
            Site.SetField(page, "UserName", new TextBox { Text = user });
            Site.SetField(page, "Password", new TextBox { Text = pwd });
            Site.SetField(page, "CheckCode", new TextBox { Text = code });
            Site.SetField(page, "FailureText", new Label());
            page.ProcessRequest(call.Context);
            // The request is a GET with no form body, so the button's click handler is called
            // directly after the page has run.
            Site.Invoke(page, "btnIn_Click");
            return page;
        }

        private static string Failure(Login page)
        {
            return ((Label)Site.Member(page, "FailureText")).Text;
        }

        [Fact]
        public void SignInChecksPasswordAndCaptcha()
        {
            Site.Open("Login.aspx", "", "");
            UserInfo right = new UserInfo("admin", "123456");
            Assert.True(right.sys_Validate);
            Assert.Equal(1, right.uid);
            Assert.False(new UserInfo("admin", "654321").sys_Validate);
            Assert.False(new UserInfo("nobody", "123456").sys_Validate);

            // The typed code "ABCD" differs from the session's "WXYZ", so the password is never
            // reached.
            Assert.Equal("验证码输入错误！", Failure(LoginPage("", "admin", "123456", "ABCD", "WXYZ")));
            // "abcd" against "ABCD" passes the captcha check, which shows the comparison ignores
            // case; only the password then fails.
            Assert.Equal("用户名或密码错误！", Failure(LoginPage("", "admin", "bad", "abcd", "ABCD")));
            // One captcha answers one try: the next password needs a new image.
            Assert.Null(System.Web.HttpContext.Current.Session["ValidateCode"]);
            Assert.Equal("页面错误！", Failure(LoginPage("", "admin", "123456", "ABCD", null)));

            LoginPage("ReturnUrl=Base/WebDataGridBase.aspx", "admin", "123456", "abcd", "ABCD");
            Assert.Equal("admin", System.Web.HttpContext.Current.Session["UserId"]);
            // The relative ReturnUrl "Base/WebDataGridBase.aspx" comes back rooted at the site as
            // "/Base/WebDataGridBase.aspx".
            Assert.Equal("/Base/WebDataGridBase.aspx", System.Web.HttpContext.Current.Response.RedirectLocation);
        }

        [Fact]
        public void CaptchaImageSetsTheSessionCode()
        {
            Site.Call call = Site.Open("Anonymous/VerifyCode.ashx", "", "");
            new Anonymous.VerifyCode().ProcessRequest(call.Context);
            Assert.Equal("image/png", call.Context.Response.ContentType);
            Assert.Matches("^[2-9A-Za-z]{4}$", (string)call.Context.Session["ValidateCode"]);
        }

        [Fact]
        public void ReturnUrlMustBeLocal()
        {
            // These are a protocol-relative URL, an absolute URL, a path with a backslash and an
            // empty value; each one falls back to the default page.
            foreach (string url in new[] { "//evil.example/x", "http://evil.example/", "/\\evil", "" })
            {
                LoginPage("ReturnUrl=" + System.Web.HttpUtility.UrlEncode(url), "admin", "123456", "abcd", "ABCD");
                Assert.Equal("/Default.aspx", System.Web.HttpContext.Current.Response.RedirectLocation);
            }
        }

        [Fact]
        public void HexAndShortDates()
        {
            // With the flag set, each byte becomes two lowercase hex digits joined by commas: '\n'
            // gives 0a and 'A' gives 41.
            Assert.Equal("0a,41", BLL.Common.ToHex("\nA", "utf-8", true));
            Assert.Equal("\nA", BLL.Common.UnHex(BLL.Common.ToHex("\nA", "utf-8", false), "utf-8"));
            // The two-digit form of this year, such as "25" in 2025, so "25.5" must give
            // 2025-05-01, while "99.12" gives 1999-12-01.
            string year = (System.DateTime.Today.Year % 100).ToString("00");
            Assert.Equal(System.DateTime.Today.Year + "-05-01", BLL.Common.FormatSDate(year + ".5"));
            Assert.Equal("1999-12-01", BLL.Common.FormatSDate("99.12"));
        }

        [Fact]
        public void MainPageShowsTheRolesMenu()
        {
            Site.Call call = Site.Open("Default.aspx", "", "1");
            Default page = new Default();
            page.ProcessRequest(call.Context);
            Assert.Equal("管理员", Site.Member(page, "UserName"));
            Assert.Equal("TORNEBEX 后台管理系统", Site.Member(page, "top"));
            JArray menus = JArray.Parse((string)Site.Member(page, "strMenus"));
            Assert.Equal(new[] { "基础数据", "系统管理" }, menus.Select(m => (string)m["title"]));
            JToken grid = menus[0]["children"][0];
            Assert.Equal("Base/WebDataGridBase.aspx?FunId=010010&CollectId=T_BD_BuildBaseInfo", (string)grid["path"]);
            Assert.Contains(menus[1]["children"], c => (string)c["id"] == "900600");
            // A quote and a backslash in a title must survive the menu's JSON text and parse back
            // unchanged.
            Assert.Equal("a\"b\\c", (string)JObject.Parse(new cls_Menus("1", "a\"b\\c", "", 1, "").json)["title"]);

            // A signed-in user who no longer exists goes back to the login page.
            call = Site.Open("Default.aspx", "", "99");
            new Default().ProcessRequest(call.Context);
            Assert.Equal("/Login.aspx", call.Context.Response.RedirectLocation);

            sysFunction functions = new sysFunction();
            // The next id under parent "900" follows the existing 900600, and a parent with no
            // children starts at suffix 001.
            Assert.Equal("900601", functions.getSysFunctionNewId("900"));
            Assert.Equal("010010010001", functions.getSysFunctionNewId("010010010"));
            Assert.Equal(new[] { "010", "900" }, functions.getFunction(1, 1).Rows.Cast<System.Data.DataRow>().Select(r => (string)r["FunId"]));

            // A role holding only the building grid sees only that module and form.
            Assert.Equal("[{\"id\":\"010\",\"title\":\"基础数据\",\"path\":\"\",\"level\":\"1\",\"icon\":\"icon-sys\",\"children\":[{\"id\":\"010010\",\"title\":\"建筑基本信息\","
                + "\"path\":\"Base/WebDataGridBase.aspx?FunId=010010&CollectId=T_BD_BuildBaseInfo\",\"level\":\"2\",\"icon\":\"icon-nav\",\"children\":[]}]}]",
                new sysFunction().getMenus(Site.Guest, sysFunction.enumClientType.WEB));
        }
    }
}
