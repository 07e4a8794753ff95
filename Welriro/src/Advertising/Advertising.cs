/*
 * Requests one ad at a time from an ad server and passes the result to subscribers through events.
 * GetTextBannerAsync and GetImageBannerAsync build the request URL from the client IP, the escaped
 * device model, a one-letter kind and AppId, then return while a callback handles the response.
 * Each callback parses the first ad element of the XML reply into a banner, raises the matching
 * event on the callback's thread, and then queues the reply's tracking pixel URLs. Both callbacks
 * share the queue and its busy flag, so a single drain loop fetches the pixels of every reply.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Xml;

namespace Welriro.Advertising
{
	public static class Advertising
	{
		/// <summary>
		/// Set while a DownloadTrackingPixels loop is draining the queue; later callers see it and
		/// leave their URLs to that loop.
		/// </summary>
		private static volatile bool _trackingPixelsDownloading = false;

		private static Queue<string> _trackingPixels = new Queue<string>();

		/// <summary>
		/// Format slots are filled out of order: {0} is the client IP, {1} the device model, {2}
		/// the banner kind passed by the caller, and {3} AppId.
		/// </summary>
		private const string _templateUrl = "http://ad.qwapi.com/adserver/render?uip={0}&ua={1}&pid=YOUR_PUBLISHER_ID&sid={3}&test=0&fmt=xml&fmtver=2.0&adm={2}";

		#region Events

		public static event EventHandler<AdvertisingImageEventArgs> ImageBannerReceived;

		private static void OnImageBannerReceived( AdvertisingImageEventArgs e )
		{
			EventHandler<AdvertisingImageEventArgs> temp = ImageBannerReceived;

			if ( temp != null )
			{
				// Handlers receive a null sender because the class is static.
				temp( null, e );
			}
		}

		public static event EventHandler<AdvertisingTextEventArgs> TextBannerReceived;

		private static void OnTextBannerReceived( AdvertisingTextEventArgs e )
		{
			EventHandler<AdvertisingTextEventArgs> temp = TextBannerReceived;

			if ( temp != null )
			{
				temp( null, e );
			}
		}

		#endregion

		#region Properties

		private static string _appId;

		public static string AppId
		{
			get { return _appId; }
			set { _appId = value; }
		}

		#endregion

		public static void GetTextBannerAsync()
		{
			// Thrown outside the try, so unlike network errors this reaches the caller.
			if ( string.IsNullOrEmpty( AppId ) )
			{
				throw new ApplicationException( "Set AppId before request banners" );
			}

			try
			{
				string url = string.Format(
					_templateUrl,
					Util.ClientIP,
					Uri.EscapeDataString( Util.DeviceModel ),
					"t",
					AppId );

				var req = WebRequest.Create( url );

				req.BeginGetResponse( new AsyncCallback( TextBannerCallback ), req );
			}
			catch ( Exception )
			{
			}
		}

		private static void TextBannerCallback( IAsyncResult result )
		{
			var req = result.AsyncState as HttpWebRequest;

			try
			{
				var resp = req.EndGetResponse( result );

				System.IO.StreamReader sr = new System.IO.StreamReader( resp.GetResponseStream() );
				TextBanner banner = new TextBanner();

				XmlDocument doc = new XmlDocument();
				// With no resolver, LoadXml does not fetch external resources that the reply
				// refers to.
				doc.XmlResolver = null;
				using ( resp )
				using ( sr )
				{
					doc.LoadXml( sr.ReadToEnd() );
				}

				XmlNodeList ads = doc.GetElementsByTagName( "ad" );
				// A reply with no ad raises no event and queues no pixels.
				if ( ads.Count == 0 )
				{
					return;
				}

				XmlNode ad = ads[ 0 ];
				banner.LinkUrl = ad[ "clickUrl" ].InnerText;
				// If an element is missing, the indexer returns null, the following InnerText
				// throws, and the catch below drops the banner without raising an event.
				banner.BodyText = ad[ "body" ][ "text" ][ "bodyText" ].InnerText;
				banner.HeadLine = ad[ "body" ][ "text" ][ "headline" ].InnerText;

				// The event fires before the pixels are queued, so handlers run before any pixel
				// request is made.
				OnTextBannerReceived( new AdvertisingTextEventArgs( banner ) );

				XmlNodeList pixels = doc.GetElementsByTagName( "trackingPixelUrl" );

				if ( pixels.Count > 0 )
				{
					lock ( _trackingPixels )
					{
						for ( int i = 0; i < pixels.Count; i++ )
						{
							_trackingPixels.Enqueue( pixels[ i ].InnerText );
						}
					}

					DownloadTrackingPixels();
				}
			}
			catch ( Exception )
			{
			}
		}

		private static void DownloadTrackingPixels()
		{
			lock ( _trackingPixels )
			{
				// Checked and set under the lock so two callbacks cannot both start draining.
				if ( _trackingPixelsDownloading )
				{
					return;
				}

				_trackingPixelsDownloading = true;
			}

			while ( _trackingPixels.Count > 0 )
			{
				string url;

				lock ( _trackingPixels )
				{
					url = _trackingPixels.Dequeue();
				}

				try
				{
					var req = WebRequest.Create( url );
					// Each pixel is fetched synchronously on the calling thread, and the response
					// is closed unread; failures are ignored so later URLs still go out.
					req.GetResponse().Close();
				}
				catch ( Exception )
				{
				}
			}

			_trackingPixelsDownloading = false;
		}

		public static void GetImageBannerAsync()
		{
			if ( string.IsNullOrEmpty( AppId ) )
			{
				throw new ApplicationException( "Set AppId before request banners" );
			}

			try
			{
				string url = string.Format(
					_templateUrl,
					Util.ClientIP,
					Uri.EscapeDataString( Util.DeviceModel ),
					"b",
					AppId );

				var req = WebRequest.Create( url );

				req.BeginGetResponse( new AsyncCallback( ImageBannerCallback ), req );
			}
			catch ( Exception )
			{
			}
		}

		private static void ImageBannerCallback( IAsyncResult result )
		{
			var req = result.AsyncState as HttpWebRequest;

			try
			{
				var resp = req.EndGetResponse( result );

				System.IO.StreamReader sr = new System.IO.StreamReader( resp.GetResponseStream() );
				ImageBanner banner = new ImageBanner();

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				using ( resp )
				using ( sr )
				{
					doc.LoadXml( sr.ReadToEnd() );
				}

				XmlNodeList ads = doc.GetElementsByTagName( "ad" );
				if ( ads.Count == 0 )
				{
					return;
				}

				XmlNode ad = ads[ 0 ];
				banner.LinkUrl = ad[ "clickUrl" ].InnerText;
				banner.ActionText = ad[ "body" ][ "banner" ][ "actionText" ].InnerText;

				string imgUrl = ad[ "body" ][ "banner" ][ "image" ][ "url" ].InnerText;

				// The image is downloaded synchronously inside the callback, before the event is
				// raised.
				WebRequest wreq = WebRequest.Create( imgUrl );

				using ( var iStream = wreq.GetResponse().GetResponseStream() )
				using ( var image = new Bitmap( iStream ) )
				{
					// A copy, as a bitmap needs its stream for as long as it lives.
					banner.Image = new Bitmap( image );
				}

				OnImageBannerReceived( new AdvertisingImageEventArgs( banner ) );

				XmlNodeList pixels = doc.GetElementsByTagName( "trackingPixelUrl" );

				if ( pixels.Count > 0 )
				{
					lock ( _trackingPixels )
					{
						for ( int i = 0; i < pixels.Count; i++ )
						{
							_trackingPixels.Enqueue( pixels[ i ].InnerText );
						}
					}

					DownloadTrackingPixels();
				}
			}
			catch ( Exception )
			{
			}
		}
	}
}
