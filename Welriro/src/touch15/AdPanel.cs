/*
 * A panel that shows either one image banner or one text banner and opens the banner's link when
 * tapped. Each ShowBanner overload stores its banner, clears the other kind, records the link and
 * invalidates the panel, so OnPaint draws the current banner over the background image or
 * BackColor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Welriro;
using Welriro.Advertising;

namespace touch15
{
	public class AdPanel: Panel
	{
		#region Fields

		private Font _textFont = new Font( "Tahoma", 12.0f, FontStyle.Regular );
		private Font _smallTextfont = new Font( "Tahoma", 9.0f, FontStyle.Regular );
		private ImageBanner _imgBanner;
		private TextBanner _txtBanner;
		private Color _foreColor = Color.Black;
		private string _url;
		private Rectangle _bannerImgRect;
		private Rectangle _bannerImgSrcRect;
		private Brush _textBrush;
		#endregion

		#region Properties

		private Image _backgroundImage;

		public Image BackgroundImage
		{
			get { return _backgroundImage; }
			set { _backgroundImage = value; }
		}

		public Color ForeColor
		{
			get { return _foreColor; }
			set
			{
				_foreColor = value;
				if ( _textBrush != null )
				{
					_textBrush.Dispose();
				}
				// The old brush is disposed before it is replaced; the constructor calls this
				// setter so that a brush exists before the first paint or Dispose.
				_textBrush = new SolidBrush( _foreColor );
			}
		}

		#endregion

		public AdPanel()
		{
			ForeColor = Color.Black;
		}

		public void ShowBanner( ImageBanner banner )
		{
			_imgBanner = banner;

			if ( _imgBanner != null )
			{
				_url = _imgBanner.LinkUrl;

				_bannerImgRect.Width = banner.Image.Width;
				_bannerImgRect.Height = banner.Image.Height;
				_bannerImgSrcRect = new Rectangle( 0, 0, banner.Image.Width, banner.Image.Height );

				// The image is drawn at double size only when that still fits the width: a 120x20
				// image in a 240-wide panel becomes 240x40 at X 0, while in a 200-wide panel it
				// stays 120x20 at X 40.
				if ( _bannerImgRect.Width * 2 <= Width )
				{
					_bannerImgRect.Width *= 2;
					_bannerImgRect.Height *= 2;
				}
				_bannerImgRect.X = ( Width - _bannerImgRect.Width ) / 2;
				_bannerImgRect.Y = 15;

				// A 1x1 image is not drawn, but its link stays set, so a tap still opens it.
				if ( banner.Image.Height == 1 && banner.Image.Width == 1 )
				{
					_imgBanner = null;
				}
			}
			else
			{
				_url = string.Empty;
			}

			// Only one kind of banner is shown at a time.
			_txtBanner = null;

			Invalidate();
		}

		public void ShowBanner( TextBanner banner )
		{
			_txtBanner = banner;

			if ( _txtBanner != null )
			{
				_url = _txtBanner.LinkUrl;
			}
			else
			{
				_url = string.Empty;
			}

			_imgBanner = null;
			Invalidate();
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			if ( BackgroundImage != null )
			{
				e.Graphics.DrawImage( BackgroundImage, 0, 0 );
			}
			else
			{
				e.Graphics.Clear( BackColor );
			}

			if ( _imgBanner != null )
			{
				e.Graphics.DrawImage( _imgBanner.Image, _bannerImgRect, _bannerImgSrcRect, GraphicsUnit.Pixel );

				SizeF actionTextSize = e.Graphics.MeasureString( _imgBanner.ActionText, _textFont );

				// The action text is centred and placed 2 pixels below the scaled image.
				e.Graphics.DrawString(
				   _imgBanner.ActionText,
				   _textFont,
				   _textBrush,
				   ( Width - actionTextSize.Width ) / 2,
				   _bannerImgRect.Height + _bannerImgRect.Y + 2 );

			}
			if ( _txtBanner != null )
			{
				SizeF headerSize = e.Graphics.MeasureString( _txtBanner.HeadLine, _smallTextfont );

				// The headline is centred at the top, and the body goes directly under it at the
				// headline's measured height.
				e.Graphics.DrawString(
				   _txtBanner.HeadLine,
				   _smallTextfont,
				   _textBrush,
				   ( Width - headerSize.Width ) / 2,
				   0 );

				SizeF bodySize = e.Graphics.MeasureString( _txtBanner.BodyText, _smallTextfont );

				e.Graphics.DrawString(
					_txtBanner.BodyText,
					_smallTextfont,
					_textBrush,
					( Width - bodySize.Width ) / 2,
					headerSize.Height );
			}
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			// Only http and https links are started; any other scheme, or a URL that cannot be
			// parsed, is ignored.
			if ( !string.IsNullOrEmpty( _url ) && IsWebLink( _url ) )
			{
				Util.SafeStart( _url );
			}

			base.OnMouseUp( e );
		}

		private static bool IsWebLink( string url )
		{
			try
			{
				Uri uri = new Uri( url );
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			}
			catch ( UriFormatException )
			{
				return false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				_textBrush.Dispose();
				_textFont.Dispose();
				_smallTextfont.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Left empty because OnPaint paints the whole background itself.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// do nothing
		}
	}
}
