using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORNEBEX.Tests
{
    /// <summary>
    /// Runs pages and handlers in this process as the site does: a request to the site's folder,
    /// a signed-in user, a session, and the test database of App.config.
    /// </summary>
    public static class Site
    {
        public static readonly string Dir;

        /// <summary>User guest of tests/data.sql: the building grid with its append button only.</summary>
        public const string Guest = "2";

        static Site()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Web.config")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            Dir = Path.Combine(dir, "src") + "/";
            AppDomain.CurrentDomain.SetData(".appPath", Dir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Mono's System.Web puts its own configuration in place when it starts; the pages read
            // this test's App.config, as they read Web.config under the site.
            new System.Web.UI.Page().ProcessRequest(new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null)));
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string contentType;

            public Request(string page, string query, string contentType, byte[] body, TextWriter output) : base(page, query, output)
            {
                this.body = body;
                this.contentType = contentType;
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return contentType;
                if (index == HeaderContentLength) return body == null ? null : body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }

        public class Call
        {
            public HttpContext Context;
            public StringWriter Output = new StringWriter();

            /// <summary>What the response wrote.</summary>
            public string Text
            {
                get
                {
                    Context.Response.Flush();
                    return Output.ToString();
                }
            }
        }

        /// <summary>
        /// A request for page with query, from user uid ("" for nobody), with a form body when post is set.
        /// </summary>
        public static Call Open(string page, string query, string uid, string post = null, string contentType = "application/x-www-form-urlencoded", byte[] body = null)
        {
            Call call = new Call();
            if (post != null) body = Encoding.UTF8.GetBytes(post);
            call.Context = new HttpContext(new Request(page, query, contentType, body, call.Output));
            call.Context.User = new GenericPrincipal(new GenericIdentity(uid, uid == "" ? "" : "Forms"), new string[0]);
            SessionStateUtility.AddHttpSessionStateToContext(call.Context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = call.Context;
            return call;
        }

        /// <summary>Runs a handler as the site does and gives its answer.</summary>
        public static string Run(IHttpHandler handler, string page, string query, string uid = "1", string post = null)
        {
            Call call = Open(page, query, uid, post);
            handler.ProcessRequest(call.Context);
            return call.Text;
        }

        /// <summary>First value of a query on the test database, "" for none.</summary>
        public static string Sql(string sql, params MySqlParameter[] paras)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["Active"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(paras);
                conn.Open();
                object value = cmd.ExecuteScalar();
                return value == null || value == DBNull.Value ? "" : value.ToString();
            }
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>A protected property or field of a page, as its markup reads it.</summary>
        public static object Member(object page, string name)
        {
            PropertyInfo p = page.GetType().GetProperty(name, Flags);
            return p != null ? p.GetValue(page) : page.GetType().GetField(name, Flags).GetValue(page);
        }

        /// <summary>Sets a control field of a page, as its markup does.</summary>
        public static void SetField(object page, string name, object value)
        {
            page.GetType().GetField(name, Flags).SetValue(page, value);
        }

        /// <summary>Calls a protected event handler of a page.</summary>
        public static void Invoke(object page, string name)
        {
            page.GetType().GetMethod(name, Flags).Invoke(page, new object[] { page, EventArgs.Empty });
        }
    }
}
