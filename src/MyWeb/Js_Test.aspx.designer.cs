namespace MyWeb
{
    public partial class Js_Test
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
