/*
 * Page class whose load handler does nothing, so the page serves its markup unchanged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TORNEBEX.WebUser
{
    public partial class WebUpdatePwd : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
