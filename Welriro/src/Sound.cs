using System;
using System.Media;

namespace Welriro
{
	/// <summary>
	/// A sound made from a WAV file's path, played through SoundHelper.
	/// </summary>
	public class Sound
	{
		#region Fields

		private SoundPlayer _player;

		#endregion

		#region Ctor
		public Sound( string fileName )
		{
			_player = new SoundPlayer( fileName );
		}
		#endregion

		#region Methods

		/// <summary>
		/// Plays the sound without waiting for it to end.
		/// </summary>
		public void Play()
		{
			_player.Play();
		}

		#endregion
	}
}
