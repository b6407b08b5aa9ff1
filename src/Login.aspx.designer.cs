namespace TORNEBEX {
    
    
    public partial class Login {
        /// <summary>
        /// form1 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        /// <summary>
        /// UserName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox UserName;
        /// <summary>
        /// Password control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox Password;
        /// <summary>
        /// CheckCode control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox CheckCode;
        /// <summary>
        /// btnIn control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnIn;
        /// <summary>
        /// FailureText control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label FailureText;
    }
}
