namespace TORNEBEX.WebUser {
    
    
    public partial class WebUpdatePwd {
        
        /// <summary>
        /// sysTheme control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlLink sysTheme;
    }
}
