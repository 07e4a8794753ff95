/*
 * Checks Util's device model and its text-measuring overloads, and SoundHelper's table of named
 * sounds. The sound test watches an output file that grows when a sound is played.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

using Welriro;

namespace touch15.Tests
{
	//Util and SoundHelper on the stand-ins for coredll.dll and the sound card (stubs/)
	public class DeviceTests
	{
		private const string SoundOutput = "/tmp/touch15-sound.wav";

		[Fact]
		public void DeviceModelIsThisMachines()
		{
			// The first line of uname -m must appear inside DeviceModel.
			Process uname = Process.Start(new ProcessStartInfo("uname", "-m") { UseShellExecute = false, RedirectStandardOutput = true });
			Assert.Contains(uname.StandardOutput.ReadLine(), Util.DeviceModel);
		}

		[Fact]
		public void LongerTextInTheSameWidthMeasuresTaller()
		{
			const string text = "a few words to wrap";
			Rectangle rect = new Rectangle(0, 0, 80, 0);
			using(Font font = new Font(FontFamily.GenericSansSerif, 10))
			using(Label label = new Label())
			using(TextBox textBox = new TextBox())
			using(Bitmap bitmap = new Bitmap(1, 1))
			using(Graphics gr = Graphics.FromImage(bitmap))
			{
				Size shortSize = Util.MeasureString(label, font, "a", rect);
				Size longSize = Util.MeasureString(label, font, text + " " + text, rect);
				Assert.True(shortSize.Height > 0 && longSize.Height > shortSize.Height);
				// Wrapping keeps the text within the 80-pixel width.
				Assert.True(longSize.Width <= rect.Width);
				// The same text measured for a TextBox is 6 pixels taller than for a Label. The
				// Graphics overload adds the same 6 when its last argument is true.
				Assert.Equal(longSize.Height + 6, Util.MeasureString(textBox, font, text + " " + text, rect).Height);

				Size line = Util.MeasureString(gr, "a", rect, false);
				Assert.True(Util.MeasureString(gr, text, rect, false).Height > line.Height);
				Assert.Equal(line.Height + 6, Util.MeasureString(gr, "a", rect, true).Height);
			}
		}

		[Fact]
		public void SoundsPlayOnlyWhileEnabled()
		{
			// Deleted first, so the file can exist only if this test wrote it.
			File.Delete(SoundOutput);
			SoundHelper.Add("beep", new Sound(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "beep.wav")));
			// A second Add under the same name throws ArgumentException.
			Assert.Throws<ArgumentException>(() => SoundHelper.Add("beep", new Sound("beep.wav")));

			SoundHelper.Enabled = false;
			SoundHelper.Play("beep");
			// While sounds are disabled, Play writes nothing.
			Assert.False(File.Exists(SoundOutput));

			SoundHelper.Enabled = true;
			// An unregistered name throws ApplicationException.
			Assert.Throws<ApplicationException>(() => SoundHelper.Play("unknown"));
			SoundHelper.Play("beep");
			// Polls for up to 5 s until the output file is longer than 44 bytes.
			for(int i = 0; i < 50 && !(File.Exists(SoundOutput) && new FileInfo(SoundOutput).Length > 44); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(new FileInfo(SoundOutput).Length > 44);
		}
	}
}
