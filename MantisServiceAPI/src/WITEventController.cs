namespace MantisServiceAPI
{
	/// <summary>
	/// The work item tracker's event controller: one a site, made when the site starts and told
	/// when it shuts down.
	/// </summary>
	public class WITEventController
	{
		private static readonly WITEventController _instance = new WITEventController();
		private bool _bShutdown;

		private WITEventController() {}

		public static object GetInstance()
		{
			return _instance;
		}

		public void SetShutdownControllerFlag(bool bShutdown)
		{
			_bShutdown = bShutdown;
		}
	}
}
