/*
 * Ad viewer that queues a low-priority request keyed by the slot's DoubleClickKeyName and
 * deserializes the XML reply into a DoubleClickAd. It then loads the ad's image and moves to
 * Visible only after that image has loaded. Any request, parse or image error hides the control
 * through HandleAdError.
 */
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace NORROVIO.ScoreCenter.Controls
{
    public class DoubleClickAdViewer : AdViewer
    {
        DoubleClickAd _currentAd;

        protected override bool HaveAd()
        {
            return _currentAd != null;
        }

        protected override void GetAd()
        {
            Uri uri = new Uri("http://ad.mo.doubleclick.net/DARTProxy/mobile.handler?k=" + _adSlot.DoubleClickKeyName + ";app=norrovio;sz=300x50&r=x&sp=xl");
            // This overload of WebRequestService adds a ticks query parameter, so every request
            // URI differs.
            Services.WebRequestService.Current.QueueLowPriorityRequest(uri, GotAd);
        }

        protected override void ShowAd()
        {
            _image.SetUriSource(new Uri(_currentAd.Image.Url), OnImageLoaded);
        }

        protected override void HandleAdClick()
        {
            Uri outUri;
            // A click is ignored unless there is a current ad whose click-through URL parses as an
            // absolute URI.
            if (_currentAd == null || string.IsNullOrEmpty(_currentAd.ClickThroughUrl) || !Uri.TryCreate(_currentAd.ClickThroughUrl, UriKind.Absolute, out outUri))
                return;

            new Common.Tasks.CustomWebBrowserTask { URL = HttpUtility.UrlEncode(_currentAd.ClickThroughUrl) }.Show();
        }

        private void GotAd(Services.QueueResponse response)
        {
            try
            {
                if (response.HasError)
                {
                    HandleAdError("Ad request failed: " + response.ErrorMessage);
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DoubleClickAd));
                    DoubleClickAd ad = serializer.Deserialize(response.ResponseStream) as DoubleClickAd;
                    // A reply without an image is dropped, and any earlier ad stays current.
                    // Before the template exists, the ad is only stored; OnApplyTemplate later
                    // shows it because HaveAd returns true.
                    if (ad != null && ad.Image != null)
                    {
                        _currentAd = ad;

                        if (_templateApplied)
                        {
                            ShowAd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleAdError("Error while processing new ad: " + ex.Message);
            }
        }

        private void OnImageLoaded(string errorMessage)
        {
            // An empty or null message means the image loaded.
            if (string.IsNullOrEmpty(errorMessage))
            {
                VisualStateManager.GoToState(this, VisibleStateName, true);
            }
            else
            {
                HandleAdError("Error while loading ad image: " + errorMessage);
            }
        }
    }
}
