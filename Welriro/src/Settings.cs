/*
 * Keeps string settings in a dictionary that is loaded from and saved to Settings.ini in the
 * executing assembly's directory, with one key=value pair per line.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Welriro
{
	public class Settings
	{
		#region Fields

		private Dictionary<string, string> settings = new Dictionary<string, string>();

		#endregion

		#region Properties

		public string this[ string settingName ]
		{
			get
			{
				if ( settings.ContainsKey( settingName ) )
				{
					return settings[ settingName ];
				}
				// A missing key reads as an empty string instead of throwing.
				return string.Empty;
			}
			set
			{
				if ( settings.ContainsKey( settingName ) )
				{
					settings[ settingName ] = value;
				}
				else
				{
					settings.Add( settingName, value );
				}
			}
		}
		#endregion

		#region Ctor
		public Settings()
		{
			Load();
		}
		#endregion

		#region Methods

		public void Save()
		{
			// Overwrites the file with exactly the entries now in the dictionary.
			string path = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Settings.ini" );

			FileStream fs = new FileStream( path, FileMode.Create );
			StreamWriter sw = new StreamWriter( fs );

			foreach ( var param in settings )
			{
				sw.WriteLine( "{0}={1}", param.Key, param.Value );
			}

			sw.Close();
			fs.Close();
		}

		public void Load()
		{
			string path = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Settings.ini" );

			if ( !File.Exists( path ) )
			{
				// With no file, the current entries are kept rather than cleared.
				return;
			}

			settings.Clear();
			string content;
			using ( FileStream fs = new FileStream( path, FileMode.Open,
				FileAccess.Read ) )
			using ( StreamReader sr = new StreamReader( fs ) )
			{
				content = sr.ReadToEnd();
			}

			string[] lines = content.Split( '\n' );

			foreach ( string line in lines )
			{
				// Splits at the first '=', so a=b=c stores key a with value b=c; lines without '='
				// are skipped.
				int index = line.IndexOf( '=' );

				if ( index != -1 )
				{
					// Only the value is trimmed, which also strips the trailing carriage return of
					// CRLF lines; a key repeated in the file makes Add throw.
					settings.Add( line.Substring( 0, index ), line.Substring( index + 1 ).Trim() );
				}
			}
		}
		#endregion
	}
}
