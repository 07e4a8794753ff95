/*
 * Gives access to the embedded resources named touch15.Properties.Resources, creating one
 * ResourceManager on first use and reusing it after that.
 */
using System.Resources;

namespace touch15.Properties
{
	/// <summary>
	/// The tile images of Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if(_resourceManager == null)
				{
					_resourceManager = new ResourceManager("touch15.Properties.Resources", typeof(Resources).Assembly);
				}
				return _resourceManager;
			}
		}
	}
}
