/*
 * Plays named Sound objects registered through Add, unless sounds are disabled.
 */
using System;
using System.Collections.Generic;

namespace Welriro
{
	public static class SoundHelper
	{
		#region Fields

		private static Dictionary<string, Sound> _soundCache = new Dictionary<string, Sound>();

		#endregion

		#region Properties

		private static bool _enabled;

		public static bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		#endregion

		#region Methods

		public static void Add( string name, Sound snd )
		{
			// Dictionary.Add throws when the name is already registered.
			_soundCache.Add( name, snd );
		}

		public static void Play( string soundType )
		{
			// When sounds are disabled, even an unknown name returns quietly; the unknown-sound
			// exception appears only while enabled.
			if ( !Enabled )
				return;

			if ( !_soundCache.ContainsKey( soundType ) )
			{
				throw new ApplicationException( "Unknown sound." );
			}

			_soundCache[ soundType ].Play();
		}

		#endregion
	}
}
