/*
 * Shows and hides a UI element by setting it as the content of a ContentPresenter found in the
 * visual tree around the current page. The presenter is looked up on first use and cached in a
 * static field, so all instances share it, and IsOpen only toggles its Visibility.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using NORROVIO.ScoreCenter.Controls;

namespace NORROVIO.ScoreCenter.Common
{
	public class PerformancePopup
	{
		#region Methods

		private bool _isOpen;
		private static ContentPresenter _popupContentPresenter = null;

		/// <summary>
		/// Content property
		/// </summary>
		public UIElement Child
		{
			get { return PopupContentPresenter.Content as UIElement; }
			set { PopupContentPresenter.Content = value; }
		}

		/// <summary>
		/// IsOpen property
		/// </summary>
		public bool IsOpen
		{
			get { return _isOpen; }
			set
			{
				if (value != _isOpen)
				{
					_isOpen = value;

					if (_isOpen)
						PopupContentPresenter.Visibility = Visibility.Visible;
					else
						PopupContentPresenter.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Popup
		/// </summary>
		private ContentPresenter PopupContentPresenter
		{
			get
			{
				// If no page is in the root frame yet, this returns null and the lookup is tried
				// again on the next access.
				if (_popupContentPresenter == null)
				{
					PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
					if (rootFrame != null)
					{
						PhoneApplicationPage page = rootFrame.Content as PhoneApplicationPage;
						if (page != null)
						{
							// Relies on the page's grandparent being a Grid whose second child is
							// a ContentPresenter.
							_popupContentPresenter = ((page.GetVisualParent().GetVisualParent() as Grid).Children[1] as ContentPresenter);
						}
					}
				}
				return _popupContentPresenter;
			}
		}

		#endregion
	}
}
