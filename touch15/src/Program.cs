/*
 * Loads high scores and settings into public static properties, then runs the main form until it
 * closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using touch15.Forms;
using touch15.Game;


namespace touch15
{
	/// <summary>
	/// Main.
	/// </summary>
	static class Program
	{
		public static double DpiFactor { get; set; }

		public static HighScores HighScores { get; set; }

		public static Welriro.Settings Settings { get; set; }
		
		[MTAThread]
		static void Main()
		{
			//Initializing and reading scores.
			HighScores = new HighScores();
			// Location is the assembly file's path, so scores.bin sits beside the executable.
			HighScores.Load(Path.Combine(
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
				"scores.bin"));
                        //Initializing and reading settings.
			Settings = new Welriro.Settings();
			Settings.Load();
			Application.Run(new frmMain());
		}
	}
}
