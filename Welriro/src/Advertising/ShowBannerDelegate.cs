/*
 * Delegate shapes for handing an image or text banner to display code.
 */
namespace Welriro.Advertising
{
	public delegate void ShowImageBannerDelegate( ImageBanner imgBanner );
	public delegate void ShowTextBannerDelegate( TextBanner txtBanner );
}
