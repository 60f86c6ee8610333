namespace Norvomex.Views.Windows
{
    using Resource = Norvomex.Assets.Strings.Resource;

    /// <summary>
    /// Tells the sender that the chosen receiver declined the request.
    /// </summary>
    public partial class RejectRequestWindow
    {
        public RejectRequestWindow(string deviceName)
        {
            InitializeComponent();
            rejectNotification.Text = string.Format(Resource.RejectNotification, deviceName);
        }
    }
}
