/*
 * Wraps a MarketplaceDetailTask behind CustomLauncherBase. ContentIdentifier and ContentType read
 * and write straight through to the one task created with the object, and ShowInternal opens that
 * same task, so the values set beforehand are the ones it uses.
 */
using Microsoft.Phone.Tasks;

namespace NORROVIO.ScoreCenter.Common.Tasks
{
	/// <summary>
	/// Custom class that defines the MarketplaceDetailTask launcher.
	/// </summary>
    public class CustomMarketplaceDetailTask : CustomLauncherBase
    {
        private MarketplaceDetailTask _launcher = new MarketplaceDetailTask();
        public string ContentIdentifier
        {
            get { return _launcher.ContentIdentifier; }
            set { _launcher.ContentIdentifier = value; }
        }

        public MarketplaceContentType ContentType
        {
            get { return _launcher.ContentType; }
            set { _launcher.ContentType = value; }
        }
        
        protected override void ShowInternal()
        {
            _launcher.Show();
        }
    }
}
