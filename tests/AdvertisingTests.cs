/*
 * Runs the advertising and client-address calls end to end and checks the results. Each request
 * test starts an asynchronous call, waits for its event through Receive, and asserts on the event
 * args. The pixel test also counts matching request lines in the server log. The panel test paints
 * an AdPanel into a bitmap and counts coloured pixels. The constructor resets the app id before
 * each test, because one test clears it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

using Welriro;
using Welriro.Advertising;

namespace touch15.Tests
{
	//Advertising and Util against the stand-in of the ad server and the address service (stubs/run)
	public class AdvertisingTests
	{
		/// <summary>
		/// The log is only read here and never cleared, so pixel counts are compared with a
		/// baseline taken at the start of the test.
		/// </summary>
		private const string ServerLog = "/tmp/touch15-adserver.log";

		public AdvertisingTests()
		{
			// xUnit makes a new instance for every test, so this runs before each one.
			Advertising.AppId = "touch15-tests";
		}

		//Makes the request and returns the event args that arrive on another thread, or null
		private static T Receive<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action request, int timeout)
			where T: EventArgs
		{
			// Set on the event's thread and read after the wait. It stays null if the timeout
			// passes first, which is how a missing event is detected.
			T received = null;
			using(ManualResetEvent arrived = new ManualResetEvent(false))
			{
				EventHandler<T> handler = delegate(object sender, T e) { received = e; arrived.Set(); };
				// Subscribing before the request means an event raised very quickly is still
				// caught.
				subscribe(handler);
				request();
				arrived.WaitOne(timeout);
				// Removing the handler stops it from catching events raised by later requests
				// after this wait has ended.
				unsubscribe(handler);
			}
			return received;
		}

		private static int PixelsFetched()
		{
			// Counts only lines that contain both substrings.
			return File.ReadAllLines(ServerLog).Count(line => line.Contains("/stub/pixel") && line.Contains("adm=b"));
		}

		[Fact]
		public void ATextBannerArrivesWithItsHeadlineBodyAndLink()
		{
			//Three in a row: a response left open holds its connection and a later request waits for it
			for(int i = 0; i < 3; i++)
			{
				TextBanner banner = Receive<AdvertisingTextEventArgs>(h => Advertising.TextBannerReceived += h,
					h => Advertising.TextBannerReceived -= h, Advertising.GetTextBannerAsync, 10000).Banner;
				Assert.NotEmpty(banner.HeadLine);
				Assert.NotEmpty(banner.BodyText);
				Assert.StartsWith("http://", banner.LinkUrl);
			}
		}

		[Fact]
		public void AnImageBannerArrivesWithItsImageAndItsPixelIsFetched()
		{
			int pixels = PixelsFetched();
			ImageBanner banner = null;
			for(int i = 0; i < 3; i++)
			{
				banner = Receive<AdvertisingImageEventArgs>(h => Advertising.ImageBannerReceived += h,
					h => Advertising.ImageBannerReceived -= h, Advertising.GetImageBannerAsync, 10000).Banner;
			}
			// Only the last of the three banners is checked for its image, text and link.
			Assert.Equal(new Size(120, 20), banner.Image.Size);
			Assert.NotEmpty(banner.ActionText);
			Assert.StartsWith("http://", banner.LinkUrl);
			// Pixel fetches can be logged after the event arrives, so this polls for up to 50 ×
			// 100 ms = 5 s before the exact check.
			for(int i = 0; i < 50 && PixelsFetched() < pixels + 3; i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(pixels + 3, PixelsFetched());
		}

		[Fact]
		public void AResponseWithNoAdFiresNoEvent()
		{
			Advertising.AppId = null;
			// With no app id the call throws at once instead of firing an event.
			Assert.Throws<ApplicationException>(() => Advertising.GetTextBannerAsync());
			Advertising.AppId = "touch15-tests";

			// Port 0 lets the system pick a free port. The listener is then set as the proxy, so
			// the request arrives here.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
			try
			{
				// Null means that no text banner event came within 2000 ms.
				Assert.Null(Receive<AdvertisingTextEventArgs>(h => Advertising.TextBannerReceived += h,
					h => Advertising.TextBannerReceived -= h, delegate
					{
						Advertising.GetTextBannerAsync();
						using(TcpClient client = server.AcceptTcpClient())
						using(StreamReader reader = new StreamReader(client.GetStream()))
						{
							// Reads request lines until the blank line that ends the header, then
							// answers with an ads element that holds no ad.
							while(reader.ReadLine().Length > 0)
							{
							}
							byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\n\r\n<ads></ads>");
							client.GetStream().Write(answer, 0, answer.Length);
						}
					}, 2000));
			}
			finally
			{
				// Restores the proxy so that later tests reach the real server.
				WebRequest.DefaultWebProxy = proxy;
				server.Stop();
			}
		}

		[Fact]
		public void RequestIpReplacesTheClientAddress()
		{
			// A value that cannot match the loopback address, so the assertions show that it was
			// replaced.
			Util.ClientIP = "unknown";
			IpUpdatedEventArgs e = Receive<IpUpdatedEventArgs>(h => Util.IpUpdated += h, h => Util.IpUpdated -= h,
				() => Util.RequestIp(15), 10000);
			Assert.Equal(IPAddress.Loopback.ToString(), e.Address);
			Assert.Equal(e.Address, Util.ClientIP);
		}

		//Red pixels of the image banner and dark pixels of text, as the panel paints them
		private static int[] Painted(AdPanel panel)
		{
			int[] count = new int[2];
			using(Bitmap bitmap = new Bitmap(panel.Width, panel.Height))
			{
				panel.DrawToBitmap(bitmap, new Rectangle(Point.Empty, panel.Size));
				for(int x = 0; x < bitmap.Width; x++)
				{
					for(int y = 0; y < bitmap.Height; y++)
					{
						Color c = bitmap.GetPixel(x, y);
						// Strong red (R over 200, G and B under 50) counts as banner. Pure red
						// 255,0,0 counts here only, because R is not under 128. The white
						// background counts in neither bucket.
						count[0] += c.R > 200 && c.G < 50 && c.B < 50 ? 1 : 0;
						count[1] += c.R < 128 && c.G < 128 && c.B < 128 ? 1 : 0;
					}
				}
			}
			return count;
		}

		[Fact]
		public void AdPanelShowingOneKindOfBannerDropsTheOther()
		{
			TextBanner text = new TextBanner();
			text.HeadLine = "Headline";
			text.BodyText = "Body text";
			ImageBanner image = new ImageBanner();
			image.ActionText = string.Empty;
			image.Image = new Bitmap(120, 20);
			using(Graphics g = Graphics.FromImage(image.Image))
			{
				g.Clear(Color.Red);
			}
			using(AdPanel panel = new AdPanel())
			{
				panel.Size = new Size(240, 80);
				panel.BackColor = Color.White;
				panel.ShowBanner(text);
				int[] painted = Painted(panel);
				// Text alone paints dark pixels and no red.
				Assert.True(painted[0] == 0 && painted[1] > 0);
				panel.ShowBanner(image);
				painted = Painted(panel);
				Assert.True(painted[0] > 0 && painted[1] == 0);
				panel.ShowBanner(text);
				// Switching back to text removes all of the image's red.
				Assert.Equal(0, Painted(panel)[0]);
			}
		}
	}
}
