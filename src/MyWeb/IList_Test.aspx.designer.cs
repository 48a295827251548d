namespace MyWeb
{
    public partial class IList_Test
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
