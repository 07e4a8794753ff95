/*
 * Pairs a tile number with its cached picture, so ImageCacheHelper.DpiFactor must be set first.
 */
using System.Drawing;

namespace touch15.Game
{
	public class GameItem
	{
		public int Number { get; set; }

		public Image Image { get; set; }

		public GameItem(int number)
		{
			Number = number;
			Image = ImageCacheHelper.GetImage(number);
		}


	}
}
