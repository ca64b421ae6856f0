/*
 * Abstract templated control that fetches and shows an ad for the slot bound to AdSlot, leaving
 * the provider-specific work to the four abstract hooks. Setting AdSlot triggers GetAd unless
 * refresh is paused. While paused, the change is remembered and replayed by EnableRefresh. The
 * control enters Hidden when its template is applied and shows any ad already fetched by then.
 * Errors go through HandleAdError, which returns the control to Hidden.
 */
using NORROVIO.ScoreCenter.Models;
using System.Windows;
using System.Windows.Controls;
using System;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Controls
{
    public abstract class AdViewer : Control
    {
        protected const string HiddenStateName = "Hidden";
        protected const string VisibleStateName = "Visible";

        public static readonly DependencyProperty AdSlotProperty =
            DependencyProperty.Register("AdSlot", typeof(AdSlot), typeof(AdViewer), new PropertyMetadata(null, OnAdSlotChanged));

        public AdSlot AdSlot
        {
            get { return (AdSlot)GetValue(AdSlotProperty); }
            set { SetValue(AdSlotProperty, value); }
        }

        /// <summary>
        /// Mirrors the AdSlot property so subclasses can read the current slot directly when
        /// building requests.
        /// </summary>
        protected AdSlot _adSlot;
        protected bool _templateApplied;
        protected bool _currentAdFailed;
        protected double _screenWidth;

        private bool _refreshIsDisabled;
        private bool _adSlotChangedWhileDisabled;
        private HyperlinkButton _hyperlinkButton;
        protected Image _image;

        public AdViewer()
        {
            DefaultStyleKey = typeof(AdViewer);
        }

        protected abstract bool HaveAd();
        protected abstract void GetAd();
        protected abstract void ShowAd();
        protected abstract void HandleAdClick();

        private static void OnAdSlotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdViewer adViewer = d as AdViewer;

            // The copy is updated even while refresh is paused, so the deferred fetch in
            // EnableRefresh uses the latest slot.
            adViewer._adSlot = (e.NewValue as AdSlot);
            if (adViewer._refreshIsDisabled)
            {
                adViewer._adSlotChangedWhileDisabled = true;
                VisualStateManager.GoToState(adViewer, HiddenStateName, true);
            }
            else
            {
                // A null slot hides the control instead of fetching.
                if (e.NewValue != null)
                {
                    adViewer.GetNextAd();
                }
                else
                {
                    VisualStateManager.GoToState(adViewer, HiddenStateName, true);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                _hyperlinkButton = GetTemplateChild("hyperlinkButton") as HyperlinkButton;
                _hyperlinkButton.Click += (s, e) => HandleAdClick();
                _image = GetTemplateChild("image") as Image;
                // This is the width of the application's root content, read once here for use by
                // subclasses.
                _screenWidth = Application.Current.Host.Content.ActualWidth;

                VisualStateManager.GoToState(this, HiddenStateName, false);
                _templateApplied = true;

                // This covers an ad that arrived before the template existed, because subclasses
                // skip ShowAd until _templateApplied is true.
                if (HaveAd())
                {
                    ShowAd();
                }
            }
            catch (Exception ex)
            {
                HandleAdError("Error in AdViewer.OnApplyTemplate: " + ex.Message);
            }
        }

        public void DisableRefresh()
        {
            _refreshIsDisabled = true;
        }

        public void EnableRefresh()
        {
            _refreshIsDisabled = false;
            // A fetch on resume happens only if the slot changed during the pause. Resuming with
            // no change leaves the current ad in place.
            if (_adSlotChangedWhileDisabled)
            {
                _adSlotChangedWhileDisabled = false;
                GetNextAd();
            }
        }

        public void Hide()
        {
            VisualStateManager.GoToState(this, HiddenStateName, false);
        }

        private void GetNextAd()
        {
            if (_adSlot != null)
            {
                GetAd();
            }
        }

        protected void HandleAdError(string errorMessage)
        {
            _currentAdFailed = true;
            // Marks the current ad as failed and posts the change to Hidden through the dispatcher
            // rather than setting the state directly.
            Deployment.Current.Dispatcher.BeginInvokeIf(() => VisualStateManager.GoToState(this, HiddenStateName, true));
        }
    }
}
