/*
 * Gathers shared helpers: a byte-size formatter, cached device model and client IP lookups, text
 * measurement through Windows CE native calls, and small wrappers for XML lookup and process
 * start. ClientIP begins with a DNS lookup and can be replaced by RequestIp, whose callback stores
 * the server's answer and raises IpUpdated. The Control overload of MeasureString prepares a
 * device context with the control's font and then hands off to the Graphics overload.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace Welriro
{
	public static class Util
	{
		#region Helper classes and structs

		/// <summary>
		/// string.Format asks GetFormat for an ICustomFormatter, receives this instance, and then
		/// calls Format for each argument.
		/// </summary>
		public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
		{
			private static FileSizeFormatProvider instance = null;

			public static FileSizeFormatProvider Instance
			{
				get
				{
					if ( instance == null )
					{
						instance = new FileSizeFormatProvider();
					}
					return instance;
				}
			}

			#region IFormatProvider Members

			public object GetFormat( Type formatType )
			{
				if ( typeof( ICustomFormatter ).IsAssignableFrom( formatType ) )
				{
					return this;
				}
				return null;
			}

			#endregion

			#region ICustomFormatter Members

			private const string fileSizeFormat = "fs";
			private static readonly string[] letters = { " B", " KB", " MB", " GB", " TB", " PB" };

			public string Format( string format, object arg, IFormatProvider formatProvider )
			{
				// Any other format, or no format, falls back to the argument's own formatting.
				if ( format == null || !format.StartsWith( fileSizeFormat ) )
				{
					return defaultFormat( format, arg, formatProvider );
				}

				decimal size;

				try
				{
					size = Convert.ToDecimal( arg );
				}
				catch ( InvalidCastException )
				{
					return defaultFormat( format, arg, formatProvider );
				}

				byte i = 0;
				// Divides by 1024 until the value is below 1024 or the PB unit is reached; 1536
				// becomes 1.5 with index 1, so "{0:fs}" gives 1.50 KB.
				for ( ; size >= 1024 && i < letters.Length - 1; i++, size /= 1024 )
				{ }

				// Digits after "fs" set the number of decimal places, so fs1 gives 1.5 KB; with no
				// digits, two places are used.
				string precision = format.Substring( fileSizeFormat.Length );

				if ( string.IsNullOrEmpty( precision ) )
				{
					precision = "2";
				}

				return string.Format( "{0:N" + precision + "}{1}", size, letters[ i ] );
			}

			private static string defaultFormat( string format, object arg, IFormatProvider formatProvider )
			{
				IFormattable formattableArg = arg as IFormattable;
				if ( formattableArg != null )
				{
					return formattableArg.ToString( format, formatProvider );
				}
				return arg.ToString();
			}

			#endregion
		}

		/// <summary>
		/// The field order Left, Top, Right, Bottom matches the Win32 RECT that DrawText reads and
		/// writes.
		/// </summary>
		private struct Rect
		{
			public Int32 Left;
			public Int32 Top;
			public Int32 Right;
			public Int32 Bottom;

			public Rect( Rectangle r )
			{
				Left = r.Left;
				Top = r.Top;
				Bottom = r.Bottom;
				Right = r.Right;
			}
		}

		#endregion

		#region P/Invoke
		/// <summary>
		/// DT_CALCRECT makes DrawText measure instead of draw, DT_WORDBREAK wraps text at the
		/// rectangle's width, and DT_EDITCONTROL measures the way a multiline edit control would.
		/// </summary>
		private const Int32 DT_CALCRECT = 0x00000400;
		private const Int32 DT_WORDBREAK = 0x00000010;
		private const Int32 DT_EDITCONTROL = 0x00002000;
		private const UInt32 SPI_GETOEMINFO = 0x102;

		[DllImport( "coredll.dll" )]
		private static extern bool SystemParametersInfo( UInt32 uiAction, UInt32 uiParam,
			StringBuilder pvParam, UInt32 fWinIni );

		[DllImport( "coredll.dll" )]
		private static extern Int32 DrawText( IntPtr hdc, String lpStr, Int32 nCount, ref Rect lpRect, Int32 wFormat );

		[DllImport( "coredll.dll" )]
		private static extern IntPtr GetDC( IntPtr hWnd );

		[DllImport( "coredll.dll" )]
		private static extern IntPtr SelectObject( IntPtr hDC, IntPtr hObject );

		[DllImport( "coredll.dll" )]
		private static extern Int32 ReleaseDC( IntPtr hWnd, IntPtr hDC );

		[DllImport( "coredll.dll" )]
		private static extern bool DeleteObject( IntPtr hObject );
		#endregion

		#region Methods

		private static string _deviceModel;

		public static string FormatBytes( Int64 value )
		{
			return string.Format( FileSizeFormatProvider.Instance, "{0:fs}", value );
		}

		public static string FormatBytes( double value )
		{
			return string.Format( FileSizeFormatProvider.Instance, "{0:fs}", value );
		}

		public static string DeviceModel
		{
			get
			{
				// Queried once and then cached; an empty result is queried again on the next read.
				if ( string.IsNullOrEmpty( _deviceModel ) )
				{
					StringBuilder sb = new StringBuilder( 100 );
					SystemParametersInfo( SPI_GETOEMINFO, ( uint )sb.Capacity, sb, 0 );
					_deviceModel = sb.ToString();
				}

				return _deviceModel;
			}
		}

		private static string _clientIp;

		public static string ClientIP
		{
			get
			{
				if ( string.IsNullOrEmpty( _clientIp ) )
				{
					string host = Dns.GetHostName();
					var hostEntry = Dns.GetHostEntry( host );

					// Takes the first address that DNS returns for the local host name.
					_clientIp = hostEntry.AddressList[ 0 ].ToString();
				}

				return _clientIp;
			}
			set
			{
				_clientIp = value;
			}
		}

		public static void RequestIp( int productid )
		{
			try
			{
				// The product id goes in the query string; failures are swallowed and no IpUpdated
				// event follows.
				var req = WebRequest.Create( string.Format( "http://welriro.com/scripts/getip.php?product={0}", productid ) );
				req.BeginGetResponse( new AsyncCallback( UpdateIpCallback ), req );
			}
			catch
			{
			}
		}

		private static void UpdateIpCallback( IAsyncResult result )
		{
			try
			{
				var req = result.AsyncState as WebRequest;

				var resp = req.EndGetResponse( result );

				using ( StreamReader sr = new StreamReader( resp.GetResponseStream() ) )
				{
					// Only the first line of the reply is kept, and it replaces any cached or
					// assigned value before handlers run.
					_clientIp = sr.ReadLine();

					IpUpdatedEventArgs args = new IpUpdatedEventArgs();
					args.Address = _clientIp;

					OnIpUpdated( args );
				}
			}
			catch
			{
			}
		}

		public static event EventHandler<IpUpdatedEventArgs> IpUpdated;

		private static void OnIpUpdated( IpUpdatedEventArgs e )
		{
			EventHandler<IpUpdatedEventArgs> temp = IpUpdated;

			if ( temp != null )
			{
				temp( null, e );
			}
		}

		public static void SafeStart( string argument )
		{
			try
			{
				// Used to open ad links; any failure to start is ignored.
				Process.Start( argument, "" );
			}
			catch ( Exception )
			{ }
		}

		public static XmlNode FindNode( XmlDocument doc, string nodeName )
		{
			// Searches the whole document and returns the first element with that name, or null if
			// there is none.
			XmlNodeList nodeList = doc.GetElementsByTagName( nodeName );

			if ( nodeList.Count > 0 )
			{
				return nodeList[ 0 ];
			}

			return null;
		}

		public static Size MeasureString( Control control, Font font, string text, Rectangle rect )
		{
			Size size = Size.Empty;

			IntPtr hFont = font.ToHfont();
			IntPtr hDC = GetDC( control.Handle );

			using ( Graphics gr = Graphics.FromHdc( hDC ) )
			{
				// The previous font is selected back before the DC is released and the HFONT
				// deleted, so the HFONT is no longer in use when DeleteObject runs.
				IntPtr hOrigFont = SelectObject( hDC, hFont );

				size = Util.MeasureString( gr, text, rect, control is TextBox );

				SelectObject( hDC, hOrigFont );
			}
			ReleaseDC( control.Handle, hDC );
			DeleteObject( hFont );
			return size;
		}

		public static Size MeasureString( Graphics gr, string text, Rectangle rect, bool textboxControl )
		{
			Rect r = new Rect( rect );

			IntPtr hDC = gr.GetHdc();

			// Starting from rect's width, DrawText with DT_CALCRECT moves the bottom edge down to
			// fit the wrapped text instead of drawing it.
			int format = DT_CALCRECT | DT_WORDBREAK;
			if ( textboxControl )
				format |= DT_EDITCONTROL;

			DrawText( hDC, text, text.Length, ref r, format );

			gr.ReleaseHdc( hDC );

			// A TextBox gets 6 extra pixels of height, so a measured rect of 0,0 to 120,40 gives
			// 120 by 46 for a TextBox and 120 by 40 otherwise.
			return new Size( r.Right - r.Left, r.Bottom - r.Top + ( textboxControl ? 6 : 0 ) );
		}

		#endregion
	}
}
