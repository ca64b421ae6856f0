/*
 * Opens URL in the phone's web browser through WebBrowserTask, with the base class raising
 * Completed on return to the launching page.
 */
using Microsoft.Phone.Tasks;

namespace NORROVIO.ScoreCenter.Common.Tasks
{
	public class CustomWebBrowserTask : CustomLauncherBase
	{
		#region Properties

		private WebBrowserTask _launcher = new WebBrowserTask();

		public string URL
		{
			get { return _launcher.URL; }
			set { _launcher.URL = value; }
		}

		#endregion

		#region Methods

		protected override void ShowInternal()
		{
			_launcher.Show();
		}

		#endregion
	}
}
