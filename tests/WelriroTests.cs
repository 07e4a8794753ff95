/*
 * Checks that Settings saves to Settings.ini beside the assembly and loads back, that Util formats
 * byte sizes, and that Util.FindNode finds elements in an XML document.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

using Welriro;

namespace touch15.Tests
{
	public class WelriroTests
	{
		[Fact]
		public void SettingsAreSavedBesideTheExeAndLoaded()
		{
			string path = Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "Settings.ini");
			File.Delete(path);
			Settings settings = new Settings();
			// An unknown key reads as an empty string.
			Assert.Equal(string.Empty, settings["Name"]);
			settings["Name"] = "Ann";
			// The second set overwrites the first, and a value containing '=' survives the round
			// trip.
			settings["Name"] = "a=b";
			settings.Save();

			Settings loaded = new Settings();
			File.Delete(path);
			Assert.Equal("a=b", loaded["Name"]);
			Assert.Equal(string.Empty, loaded["Missing"]);
		}

		[Fact]
		public void FormatsByteSizes()
		{
			Assert.Equal(string.Format("{0:N2} B", 512m), Util.FormatBytes(512L));
			Assert.Equal(string.Format("{0:N2} KB", 1.5m), Util.FormatBytes(1536.0));
			// fs with a digit sets the precision. 2048 PB stays in PB, the largest unit, and other
			// formats and non-number arguments pass through.
			Assert.Equal(string.Format("{0:N0} MB", 3m), string.Format(Util.FileSizeFormatProvider.Instance, "{0:fs0}", 3L * 1024 * 1024));
			Assert.Equal(string.Format("{0:N1} PB", 2048m), string.Format(Util.FileSizeFormatProvider.Instance, "{0:fs1}", 2048m * 1024 * 1024 * 1024 * 1024 * 1024));
			Assert.Equal("0042", string.Format(Util.FileSizeFormatProvider.Instance, "{0:D4}", 42));
			Assert.Equal("http://host/", string.Format(Util.FileSizeFormatProvider.Instance, "{0:fs}", new Uri("http://host/")));
		}

		[Fact]
		public void FindNodeReturnsTheFirstElementOrNull()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<ad><a>1</a><b><a>2</a></b></ad>");
			// The top-level a comes first in document order, so its text is 1.
			Assert.Equal("1", Util.FindNode(doc, "a").InnerText);
			Assert.Null(Util.FindNode(doc, "c"));
		}
	}
}
