/*
 * Sign-in page. Each load copies the query string into GetPara and signs out any authenticated
 * user; the first load also sends no-cache headers and turns off autocomplete on the credential
 * boxes. btnIn_Click compares the typed captcha with Session["ValidateCode"] and checks the name
 * and password through UserInfo. On success it sets a forms cookie named by U_Id, stores UserId in
 * the session and redirects. Default and the handlers parse the identity name as an int, so U_Id
 * must be numeric text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using TORNEBEX.BLL;

namespace TORNEBEX
{
    public partial class Login : System.Web.UI.Page
    {
        //URL中的参数
        private Dictionary<string, string> GetPara = new Dictionary<string, string>();
        protected string webtitle { get { return Glo.web_title; } }
        protected string SystemName { get { return Glo.default_top; } }
        protected void Page_Load(object sender, EventArgs e)
        {
            foreach (string k in Request.QueryString.AllKeys)
            {
                // AllKeys holds null for a bare value with no name, such as ?abc, and
                // Dictionary.Add rejects a null key, so such entries are skipped.
                if (k != null) GetPara.Add(k, Request.QueryString[k]);
            }
            if (User.Identity.IsAuthenticated)
            {
                FormsAuthentication.SignOut();
            }
            if (!IsPostBack)
            {
                Response.AppendHeader("Pragma", "no-cache");
                Response.AppendHeader("Cache-Control", "must-revalidate");
                Response.AppendHeader("Cache-Control", "no-cache");
                Response.AppendHeader("Cache-Control", "no-store");
                Response.Expires = 0;
                UserName.Attributes.Add("autocomplete", "off");
                Password.Attributes.Add("autocomplete", "off");
            }
        }

        protected void btnIn_Click(object sender, EventArgs e)
        {
            try
            {
                // The comparison ignores case. A missing ValidateCode makes ToString throw, and
                // the catch turns that into the page-error message.
                if (Session["ValidateCode"].ToString().ToLower() == CheckCode.Text.ToLower())
                {
                    UserInfo user = new UserInfo(UserName.Text, Password.Text);
                    if (user.sys_Validate)
                    {
                        // Passing false makes the cookie last only for the browser session.
                        FormsAuthentication.SetAuthCookie(user.U_Id, false);
                        Session["UserId"] = user.UserId;
                        string url;
                        switch (user.RoleId)
                        {
                            // Every role takes the default branch: go to ReturnUrl when it is
                            // present and local, otherwise to Default.aspx.
                            default: url = GetPara.ContainsKey("ReturnUrl") && IsLocalUrl(GetPara["ReturnUrl"]) ? GetPara["ReturnUrl"] : "Default.aspx"; break;
                        }
                        Response.Redirect(url);
                    }
                    else
                    {
                        FailureText.Text = "用户名或密码错误！";
                    }
                }
                else
                {
                    FailureText.Text = "验证码输入错误！";
                }
            }
            catch
            {
                FailureText.Text = "页面错误！";
            }
            finally
            {
                // A captcha answers one try only; the next needs a new image.
                Session.Remove("ValidateCode");
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            foreach (char c in url)
            {
                if (char.IsControl(c)) return false;
            }
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\")) return false;
            Uri uri;
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }
    }
}
