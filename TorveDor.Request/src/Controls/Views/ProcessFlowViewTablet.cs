namespace TorveDor.Request.Controls.Views
{
    /// <summary>
    /// The process flow on a tablet: the same steps as on a phone.
    /// </summary>
    public class ProcessFlowViewTablet : ProcessFlowView
    {
    }
}
