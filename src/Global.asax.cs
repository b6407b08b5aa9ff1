/*
 * ASP.NET application class; its start handler runs no setup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace TORNEBEX
{
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
        }

    }
}
