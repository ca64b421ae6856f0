using Microsoft.Phone.Tasks;

namespace NORROVIO.ScoreCenter.Common.Tasks
{
	/// <summary>
	/// Wraps EmailComposeTask so it can be shown through the app's own launcher base; the
	/// properties forward directly to the wrapped task.
	/// </summary>
	public class CustomEmailComposeTask : CustomLauncherBase
	{
		private readonly EmailComposeTask _launcher = new EmailComposeTask();
		/// <summary>
		/// Gets or sets the message body of the email.
		/// </summary>
		public string Body
		{
			get { return _launcher.Body; }
			set { _launcher.Body = value; }
		}

		/// <summary>
		/// Gets or sets a semicolon-delimeted list of email addresses that will receive the message copy.
		/// </summary>
		public string Cc
		{
			get { return _launcher.Cc; }
			set { _launcher.Cc = value; }
		}

		/// <summary>
		/// Gets or sets the message subject of the email.
		/// </summary>
		public string Subject
		{
			get { return _launcher.Subject; }
			set { _launcher.Subject = value; }
		}

		/// <summary>
		/// Gets or sets a semicolon-delimeted list of email addresses that will receive the message.
		/// </summary>
		public string To
		{
			get { return _launcher.To; }
			set { _launcher.To = value; }
		}

		protected override void ShowInternal()
		{
			// Called by the base class; the base decides when the launcher may be shown.
			_launcher.Show();
		}
	}
}
