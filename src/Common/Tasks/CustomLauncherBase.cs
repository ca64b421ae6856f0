/*
 * Base for launchers that leave the page and raise Completed when the user comes back. Show
 * records the current page and subscribes to its navigation events before ShowInternal runs, so
 * the return navigation is caught.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace NORROVIO.ScoreCenter.Common.Tasks
{
	public abstract class CustomLauncherBase
	{
		#region Properties

		private PhoneApplicationPage _launchedFromPage;

		#endregion

		#region Events

		public event EventHandler Completed;

		#endregion

		#region Methods

		public void Show()
		{
			PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
			_launchedFromPage = rootFrame.Content as PhoneApplicationPage;
			_launchedFromPage.NavigationService.Navigated += new NavigatedEventHandler(rootFrame_Navigated);

			ShowInternal();
		}

		protected abstract void ShowInternal();

		void rootFrame_Navigated(object sender, NavigationEventArgs e)
		{
			// Only navigation back to the recorded page counts; the handler then unsubscribes, so
			// Completed fires once per Show.
			if (e.Content == _launchedFromPage)
			{
				_launchedFromPage.NavigationService.Navigated -= new NavigatedEventHandler(rootFrame_Navigated);

				if (Completed != null)
					Completed(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
