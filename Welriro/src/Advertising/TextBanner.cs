/*
 * Holds one text ad as filled from the server reply: the headline, the body text and the link
 * opened on tap.
 */
namespace Welriro.Advertising
{
	public class TextBanner
	{
		private string _bodyText;

		public string BodyText
		{
			get { return _bodyText; }
			set { _bodyText = value; }
		}

		private string _headLine;

		public string HeadLine
		{
			get { return _headLine; }
			set { _headLine = value; }
		}

		private string _linkUrl;

		public string LinkUrl
		{
			get { return _linkUrl; }
			set { _linkUrl = value; }
		}
	}
}
