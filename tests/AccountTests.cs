/*
 * Drives the password, operation-log, log-list, photo-upload and table-creation code through Site.
 * Site sets up a request context for a user id; the test then runs the handler or page and reads
 * the database back with Site.Sql. User "1" holds the rights the admin paths need and Site.Guest
 * lacks some of them, so most tests make the same call as both and compare the answers. The tests
 * share one database: the password test sets the original password back at its end, and the log
 * tests compare against counts read with the handler's own filters rather than fixed numbers.
 */
using System.Drawing;
using System.Linq;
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
        /// <summary>
        /// Runs the password-change handler for a user whose session already holds the check code
        /// ABCD and gives the response text.
        /// </summary>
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
            // A wrong check code and a wrong old password both get this same answer.
            const string failed = "{\"success\":false,\"info\":\"失败，请检查原密码、验证码是否正确！\"}";
            // Here the old password and the code are right, but pwd a1 and rpwd a2 differ, so only
            // the mismatch is reported.
            Assert.Equal("{\"success\":false,\"info\":\"密码与确认密码不一致！\"}", ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a2&textValidateCode=abcd"));
            Assert.Equal(failed, ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abce"));
            Assert.Equal(failed, ChangePassword("1", "admin", "oldpwd=654321&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            // Each call stores the code again, yet after the last one it is gone from the session,
            // so one code can't be tried a second time.
            Assert.Null(System.Web.HttpContext.Current.Session["ValidateCode"]);
            Assert.Equal("非法调用，不允许提交", ChangePassword(Site.Guest, "guest", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            // None of the refused calls changed the password: 123456 still validates.
            Assert.True(new UserInfo("admin", "123456").sys_Validate);

            // The code is matched without regard to case: abcd passes here and ABCD passes below.
            Assert.Equal("{\"success\":true,\"info\":\"成功！\"}", ChangePassword("1", "admin", "oldpwd=123456&pwd=a1&rpwd=a1&textValidateCode=abcd"));
            Assert.True(new UserInfo("admin", "a1").sys_Validate);
            // The password is set back to 123456 so that later tests can still log in with it.
            Assert.Equal("{\"success\":true,\"info\":\"成功！\"}", ChangePassword("1", "admin", "oldpwd=a1&pwd=123456&rpwd=123456&textValidateCode=ABCD"));
            Assert.True(new UserInfo("admin", "123456").sys_Validate);
        }

        /// <summary>
        /// Opens the operation-log page as the given user and gives where it redirected to, or null
        /// where the page rendered.
        /// </summary>
        private static string OpenLogPage(string uid)
        {
            Site.Call call = Site.Open("SysLog/OperationLog.aspx", "", uid);
            new OperationLog().ProcessRequest(call.Context);
            return call.Context.Response.RedirectLocation;
        }

        [Fact]
        public void OperationLogPageChecksItsRightAndIsLogged()
        {
            // Gets the newest log text user @u wrote for function 900600; explain is quoted
            // because MariaDB reserves the word.
            const string explain = "SELECT `explain` FROM sys_Log WHERE uid=@u AND funid='900600' ORDER BY id DESC LIMIT 1";
            Assert.Null(OpenLogPage("1"));
            Assert.Equal("【操作日志】打开", Site.Sql(explain, new MySqlParameter("u", 1)));
            // The guest is sent to the no-access page, and the denial is logged under uid 2, the
            // guest's id.
            Assert.Equal("/NoAccess.html", OpenLogPage(Site.Guest));
            Assert.Equal("【操作日志】【操作日志】无权限", Site.Sql(explain, new MySqlParameter("u", 2)));
        }

        /// <summary>
        /// Runs the log-list handler with the given filters as user 1 by default and parses its
        /// JSON answer.
        /// </summary>
        private static JObject LogList(string query, string uid = "1")
        {
            return JObject.Parse(Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=loglist&" + query, uid));
        }

        [Fact]
        public void LogListFiltersByFunctionUserAndDate()
        {
            // One entry from user 1 and one from the guest make sure today's log has rows to
            // filter.
            OpenLogPage("1");
            OpenLogPage(Site.Guest);
            string today = System.DateTime.Today.ToString("yyyy-MM-dd");
            // funcid 9006 matches every function id that starts with it, which is why the count
            // below uses LIKE '9006%'.
            JObject list = LogList("funcid=9006&uid=1&start=" + today + "&end=" + today);
            Assert.True((bool)list["success"]);
            Assert.Equal(Site.Sql("SELECT COUNT(*) FROM sys_Log WHERE uid=1 AND funid LIKE '9006%'"), list["data"].Count().ToString());
            JToken row = list["data"].First;
            // Each row carries the function's and the user's names joined in, not only their ids.
            Assert.Equal("900600|操作日志|管理员", row["funcid"] + "|" + row["FunName"] + "|" + row["UserName"]);
            Assert.StartsWith(today + " ", (string)row["ctime"]);
            // Empty filters select the whole log.
            Assert.Equal(Site.Sql("SELECT COUNT(*) FROM sys_Log"), LogList("funcid=&uid=&start=&end=")["data"].Count().ToString());
            Assert.Empty(LogList("funcid=010&uid=&start=&end=")["data"]);
            // A start of tomorrow, or an end of yesterday below, leaves out all of today's rows.
            Assert.Empty(LogList("funcid=&uid=&start=" + System.DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "&end=")["data"]);
            Assert.Empty(LogList("funcid=&uid=&start=&end=" + System.DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"))["data"]);

            Assert.Equal("{\"success\":false,\"info\":\"【操作日志】无权限\"}", Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=loglist&funcid=&uid=&start=&end=", Site.Guest));
            // An unknown func value gives the generic error answer, even for user 1.
            Assert.Equal("{\"success\":false,\"info\":\"未知错误\"}", Site.Run(new OperationLogHandler(), "SysLog/OperationLogHandler.ashx", "func=other"));
        }

        /// <summary>
        /// Posts one file as multipart/form-data to the upload handler with id=1 and gives the
        /// handler's answer; the body is written by hand, with the file's bytes between the part
        /// header and the closing boundary.
        /// </summary>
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
            // A 4×4 PNG is small and of an accepted type, so it is stored unchanged.
            MemoryStream png = new MemoryStream();
            using (Bitmap image = new Bitmap(4, 4))
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            string answer = Upload("photo.png", png.ToArray());
            string file = Site.Sql("SELECT F_PhotoFile FROM T_Expert_Main WHERE Id=1");
            // The stored path is relative, uses backslashes, and its file name begins with 1_, the
            // id that was posted.
            Assert.StartsWith("\\UploadFiles\\1_", file);
            // The answer is script-style object text, not strict JSON, with each backslash of the
            // path doubled.
            Assert.Equal("{success:true,file:\"" + file.Replace("\\", "\\\\") + "\"}", answer);
            // On disk the path lies under Site.Dir with the backslashes turned to slashes, and the
            // stored bytes equal the posted ones.
            Assert.Equal(png.ToArray(), File.ReadAllBytes(Site.Dir + file.Replace('\\', '/')));

            // A .txt file is refused by its extension.
            Assert.Equal("{success:false,err:\"照片，支持格式：|jpg|gif|bmp|png\"}", Upload("notes.txt", Encoding.UTF8.GetBytes("text")));
            // An all-zero .jpg of 102400 bytes, 100×1024, is refused for its size.
            Assert.Equal("{success:false,err:\"照片，文件大小不能超过100K\"}", Upload("big.jpg", new byte[102400]));
            // Neither refused upload changed the stored path.
            Assert.Equal(file, Site.Sql("SELECT F_PhotoFile FROM T_Expert_Main WHERE Id=1"));

            // A photo is compressed to JPEG under the size limit, read from its start; one that cannot get under it fails.
            MemoryStream noise = new MemoryStream();
            // The fixed seed makes the random-pixel image the same on every run, and noise like
            // this hardly compresses.
            System.Random random = new System.Random(1);
            using (Bitmap image = new Bitmap(200, 200))
            {
                for (int x = 0; x < 200; x++)
                    for (int y = 0; y < 200; y++)
                        image.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                image.Save(noise, System.Drawing.Imaging.ImageFormat.Png);
            }
            Stream jpeg;
            Assert.True(FileHelper.CompressImage(noise, out jpeg));
            // The returned stream is read from its start, and JPEG data begins with the bytes FF
            // D8.
            Assert.Equal(new[] { 0xFF, 0xD8 }, new[] { jpeg.ReadByte(), jpeg.ReadByte() });
            Assert.False(FileHelper.CompressImage(noise, out jpeg, 90, 1));
        }

        [Fact]
        public void CreateTableFromFieldDefinitions()
        {
            // Opening a page as user 1 sets up the request context that CreateTable runs in.
            Site.Open("Default.aspx", "", "1");
            // T_New is a main table (MainTable 1) and T_New_Detail a detail table (0); their
            // fields follow, ordered by OrderSame.
            Site.Sql("INSERT INTO sys_Collect (CollectId, Description, MainTable, CollectType) VALUES ('T_New', '新表', 1, 'table'), ('T_New_Detail', '明细', 0, 'table')");
            Site.Sql("INSERT INTO sys_Item (CollectId, FieldName, Description, FieldType, FieldLen, FieldDec, OrderSame) VALUES " +
                "('T_New', 'F_Name', '名称', 'VARCHAR', 50, 0, 1), ('T_New', 'F_Count', '数量', 'INT', 4, 0, 2), ('T_New', 'F_Price', '单价', 'NUMERIC', 12, 2, 3), " +
                "('T_New', 'F_Day', '日期', 'DATETIME', 0, 0, 4), ('T_New', 'F_Note', '说明', 'TEXT', 0, 0, 5), ('T_New', 'F_Photo', '照片', 'IMAGE', 0, 0, 6), " +
                "('T_New_Detail', 'F_Item', '项目', 'VARCHAR', 20, 0, 1)");
            // Lists a table's columns as name, type and extra, in column order, joined by commas.
            const string columns = "SELECT GROUP_CONCAT(CONCAT(COLUMN_NAME, ' ', COLUMN_TYPE, IF(EXTRA = '', '', CONCAT(' ', EXTRA))) ORDER BY ORDINAL_POSITION) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t";
            Assert.True(new sysUpdateDatabase().CreateTable("T_New"));
            // Id and OrderId come first. The INT with FieldLen 4 becomes int(11), NUMERIC 12,2
            // becomes decimal(12,2), TEXT becomes longtext and IMAGE longblob. The schema holds
            // the table name in lower case, so t_new is asked for.
            Assert.Equal("Id int(11) auto_increment,OrderId int(11),F_Name varchar(50),F_Count int(11),F_Price decimal(12,2),F_Day datetime,F_Note longtext,F_Photo longblob",
                Site.Sql(columns, new MySqlParameter("t", "t_new")));
            // Id is the table's primary key.
            Assert.Equal("PRIMARY", Site.Sql("SELECT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 't_new' AND COLUMN_NAME = 'Id'"));
            Assert.True(new sysUpdateDatabase().CreateTable("T_New_Detail"));
            // A detail table also gets parentId and Status columns next to Id and OrderId.
            Assert.Equal("Id int(11) auto_increment,parentId int(11),OrderId int(11),Status varchar(10),F_Item varchar(20)", Site.Sql(columns, new MySqlParameter("t", "t_new_detail")));
            // A name with no sys_Collect entry creates no table.
            Assert.False(new sysUpdateDatabase().CreateTable("No_Collect"));
        }
    }
}
