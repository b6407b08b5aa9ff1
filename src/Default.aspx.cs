using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TORNEBEX.BLL;

namespace TORNEBEX
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// Filled in Page_Load from the numeric forms-authentication name; UserName depends on it.
        /// </summary>
        private UserInfo user;
        protected string strMenus 
        {
            get 
            {
                sysFunction fun = new sysFunction();
                // Built on every read, so each use in the markup queries the menu again.
                return fun.getMenus(User.Identity.Name, sysFunction.enumClientType.WEB);
            }
        }
        protected string top { get { return Glo.default_top; } }
        protected string webtitle { get { return Glo.web_title; } }
        protected string UserName { get { return user.UserName; } }
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The identity name holds a numeric user id; a non-numeric name or a failed lookup
                // goes back to the login page.
                user = new UserInfo(int.Parse(User.Identity.Name));
            }
            catch
            {
                Response.Redirect("Login.aspx");
            }
        }
    }
}
