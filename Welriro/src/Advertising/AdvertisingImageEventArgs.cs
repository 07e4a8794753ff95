/*
 * Carries one parsed image banner to handlers of the ImageBannerReceived event.
 */
using System;

namespace Welriro.Advertising
{
	 public class AdvertisingImageEventArgs : EventArgs
	 {
		 private ImageBanner _banner;

		 public ImageBanner Banner
		 {
			 get { return _banner; }
			 set { _banner = value; }
		 }

		 public AdvertisingImageEventArgs( ImageBanner banner )
		 {
			 Banner = banner;
		 }
	 }
}
