/*
 * Loads each tile picture from resources once and keeps it in a 16-slot array, and GetImage throws
 * while DpiFactor is -1.
 */
using System;
using System.Drawing;

namespace touch15.Game
{
	public static class ImageCacheHelper
	{
		#region Fields

		private static Image[] images = new Bitmap[16];

		public static double DpiFactor = -1;

		#endregion		

		#region Methods

		public static Image GetImage(int index)
		{
			if(DpiFactor == -1)
			{
				throw new ApplicationException("Unable to get image. Set dpiFactor");
			}
			// Only factors 1 and 2 load anything; any other value leaves the slot null, so null is
			// returned.
			if(images[index] == null)
			{
				if(DpiFactor == 2)
				{
					images[index] = (Bitmap) Properties.Resources.ResourceManager.GetObject(string.Format("_{0}", index));

				}
				if(DpiFactor == 1)
				{
					if(index == 1)
					{
						images[index] = (Bitmap) Properties.Resources.ResourceManager.GetObject("_16");
					}
					else
					{
						images[index] = (Bitmap) Properties.Resources.ResourceManager.GetObject(string.Format("_{0}1", index));
					}
				}
			}
			return images[index];
		}

		#endregion

	}
}
