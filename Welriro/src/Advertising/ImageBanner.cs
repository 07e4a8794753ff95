/*
 * Holds one image ad: the action text shown under it, the downloaded picture, and the URL opened
 * when the panel is tapped.
 */
namespace Welriro.Advertising
{
	public class ImageBanner
	{
		#region Fields

		private string _actionText;

		private System.Drawing.Image _image;

		private string _linkUrl;
		#endregion

		#region Properties

		public string ActionText
		{
			get { return _actionText; }
			set { _actionText = value; }
		}

		public System.Drawing.Image Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public string LinkUrl
		{
			get { return _linkUrl; }
			set { _linkUrl = value; }
		}
		#endregion
	}
}
