using System.Drawing;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using TORNEBEX.Base;
using TORNEBEX.BLL;
using TORNEBEX.SysLog;
using Xunit;

namespace TORNEBEX.Tests
{
    public class AccountTests
    {
        private static string ChangePassword(string uid, string userId, string post)
        {
            Site.Call call = Site.Open("Base/SaveData.ashx", "type=form_modipwd", uid, post);
            call.Context.Session["ValidateCode"] = "ABCD";
            call.Context.Session["UserId"] = userId;
            new SaveData().ProcessRequest(call.Context);
            return call.Text;
        }

        [Fact]
        public void ChangeOwnPassword()
        {
            const string failed = "{\"success\":false,\"info\":\"失败，请检查原密码、验证码是否正确！\"}";
            Assert.Equal("{\"success\":false,\"info\":\"密码与确认密码不一致！\"}", ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a2&textValidateCode=abcd"));
            Assert.Equal(failed, ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abce"));
            Assert.Equal(failed, ChangePassword("1", "admin", "oldpwd=654321&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            Assert.Equal("非法调用，不允许提交", ChangePassword(Site.Guest, "guest", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            Assert.True(new UserInfo("admin", "123456").sys_Validate);

            Assert.Equal("{\"success\":true,\"info\":\"成功！\"}", ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            Assert.True(new UserInfo("admin", "a1").sys_Validate);
            Assert.Equal("{\"success\":true,\"info\":\"成功！\"}", ChangePassword("1", "admin", "oldpwd=a1&pwd=123456&rpwd=123456&textValidateCode=ABCD"));
            Assert.True(new UserInfo("admin", "123456").sys_Validate);
        }

        [Fact]
        public void OperationLogPageChecksItsRight()
        {
            Site.Call call = Site.Open("SysLog/OperationLog.aspx", "", "1");
            new OperationLog().ProcessRequest(call.Context);
            Assert.Null(call.Context.Response.RedirectLocation);

            call = Site.Open("SysLog/OperationLog.aspx", "", Site.Guest);
            new OperationLog().ProcessRequest(call.Context);
            Assert.Equal("/NoAccess.html", call.Context.Response.RedirectLocation);
        }

        [Fact]
        public void LogListAnswersByRight()
        {
            JObject list = JObject.Parse(Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=loglist&funcid=9006&uid=1&start=2026-01-01&end=2026-12-31"));
            Assert.False((bool)list["success"]);
            Assert.Contains("SQL syntax", (string)list["info"]);
            Assert.Equal("{\"success\":false,\"info\":\"【操作日志】无权限\"}", Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=loglist&funcid=&uid=&start=&end=", Site.Guest));
            Assert.Equal("{\"success\":false,\"info\":\"未知错误\"}", Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=other"));
        }

        private static string Upload(string fileName, byte[] content)
        {
            const string boundary = "----tornebex";
            MemoryStream body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(tail, 0, tail.Length);
            Site.Call call = Site.Open("Base/upload.ashx", "id=1", "1", null, "multipart/form-data; boundary=" + boundary, body.ToArray());
            new upload().ProcessRequest(call.Context);
            return call.Text;
        }

        [Fact]
        public void UploadPhoto()
        {
            MemoryStream png = new MemoryStream();
            using (Bitmap image = new Bitmap(4, 4))
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            string answer = Upload("photo.png", png.ToArray());
            string file = Site.Sql("SELECT F_PhotoFile FROM T_Expert_Main WHERE Id=1");
            Assert.StartsWith("\\UploadFiles\\1_", file);
            Assert.Equal("{success:true,file:\"" + file + "\"}", answer);
            Assert.Equal(png.ToArray(), File.ReadAllBytes(Site.Dir + file.Replace('\\', '/')));

            Assert.Equal("{success:false,err:\"照片，支持格式：|jpg|gif|bmp|png\"}", Upload("notes.txt", Encoding.UTF8.GetBytes("text")));
            Assert.Equal("{success:false,err:\"照片，文件大小不能超过100K\"}", Upload("big.jpg", new byte[102400]));
            Assert.Equal(file, Site.Sql("SELECT F_PhotoFile FROM T_Expert_Main WHERE Id=1"));
        }

        [Fact]
        public void ThemeQueriesAreSqlServers()
        {
            // The given theme SQL names Id in both tables and uses isnull(a,b): MariaDB refuses both.
            Assert.Equal("", Site.Run(new LoadData(), "Base/LoadData.ashx", "type=theme"));
            MySqlException e = Assert.Throws<MySqlException>(() => Site.Run(new LoadData(), "Base/LoadData.ashx", "type=themelist"));
            Assert.Contains("isnull", e.Message);
        }

        [Fact]
        public void CreateTableDdlIsSqlServers()
        {
            Site.Open("Default.aspx", "", "1");
            Site.Sql("INSERT INTO sys_Collect (CollectId, Description, MainTable, CollectType) VALUES ('T_New', '新表', 1, 'table')");
            Site.Sql("INSERT INTO sys_Item (CollectId, FieldName, Description, FieldType, FieldLen, OrderSame) VALUES ('T_New', 'F_Name', '名称', 'VARCHAR', 50, 1)");
            Assert.False(new sysUpdateDatabase().CreateTable("T_New"));
            Assert.Equal("", Site.Sql("SHOW TABLES LIKE 't_new'"));
            Assert.False(new sysUpdateDatabase().CreateTable("No_Collect"));
        }
    }
}
