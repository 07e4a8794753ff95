/*
 * Carries one parsed text banner to handlers of the TextBannerReceived event.
 */
using System;

namespace Welriro.Advertising
{
	 public class AdvertisingTextEventArgs : EventArgs
	 {
		 private TextBanner _banner;

		 public TextBanner Banner
		 {
			 get { return _banner; }
			 set { _banner = value; }
		 }

		 public AdvertisingTextEventArgs( TextBanner banner )
		 {
			 Banner = banner;
		 }
	 }
}
