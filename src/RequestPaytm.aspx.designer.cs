public partial class PaymentGateway_RequestPaytm
{
    protected global::System.Web.UI.WebControls.HiddenField hidCallFormPost;
}
