/*
 * Guards the operation-log page. The user id taken from the identity name is checked for function
 * 900600, and every visit is logged with the result. A refused user is redirected to the
 * configured no-access page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TORNEBEX.BLL;

namespace TORNEBEX.SysLog
{
    public partial class OperationLog : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            UserInfo user = new UserInfo(int.Parse(User.Identity.Name));
            string info;
            if (user.isFunctionPass("900600", out info))//验证功能权限
            {
                Log.FunctionLog(user.uid, "900600", "【操作日志】打开");
            }
            else
            {
                Log.FunctionLog(user.uid, "900600", "【操作日志】" + info);
                Response.Redirect(Glo.noaccess_url);
            }
        }
    }
}
