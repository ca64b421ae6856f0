/*
 * Wraps a MediaPlayerLauncher behind CustomLauncherBase and passes the playback controls, media
 * location and media Uri through to the inner launcher, which ShowInternal displays.
 */
using System;
using Microsoft.Phone.Tasks;

namespace NORROVIO.ScoreCenter.Common.Tasks
{
    public class CustomMediaPlayerLauncher : CustomLauncherBase
    {
        private MediaPlayerLauncher _launcher = new MediaPlayerLauncher();

        public MediaPlaybackControls Controls
        {
            get { return this._launcher.Controls; }
            set { this._launcher.Controls = value; }
        }

        /// <summary>
        /// This property is write-only: the value goes straight to the inner launcher and cannot be
        /// read back through this class.
        /// </summary>
        public MediaLocationType Location
        {
            set { this._launcher.Location = value; }
        }

        public Uri Media
        {
            get { return this._launcher.Media; }
            set { this._launcher.Media = value; }
        }

        protected override void ShowInternal()
        {
            this._launcher.Show();
        }
    }
}
