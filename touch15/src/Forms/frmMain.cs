/*
 * Builds its controls in OnLoad once the screen DPI is known: the tile size sets the board width,
 * and the state label and ad panel stack below the board. A game runs from NewGame until GameHost
 * raises Victory, while Turn and a one-second timer update the label. Victory stops both, stores a
 * score under the name the player gives, saves scores and settings, and shows the table. Banners
 * alternate between image and text. The first is requested when the address request reports back,
 * and another with each new game from the menu.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using touch15.Game;
using Welriro;
using Welriro.Advertising;

namespace touch15.Forms
{
	/// <summary>
	/// The main window: the board, the turns and time under it, the ad panel, and the menu.
	/// </summary>
	public class frmMain: Form
	{
		//Moves made by Mix to shuffle a new game
		private const int MixTurns = 1000;

		//The game's ids at the ad server and the address service
		private const string AdAppId = "touch15";
		private const int ProductId = 15;

		private GameHost _gameHost;
		private Label _lblState;
		private AdPanel _adPanel;
		/// <summary>
		/// False at start, so the first banner requested is an image.
		/// </summary>
		private bool _textBannerNext;
		private Timer _timer;
		private int _turns;
		private int _seconds;

		public frmMain()
		{
			Text = "touch15";
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			Menu = new MainMenu();
			Menu.MenuItems.Add("New game", delegate { NewGame(); RequestBanner(); });
			Menu.MenuItems.Add("Scores", delegate { ShowScores(); });
			Menu.MenuItems.Add("Exit", delegate { Close(); });
			_timer = new Timer();
			_timer.Interval = 1000;
			_timer.Tick += new EventHandler(Timer_Tick);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Tile images exist for factor 1 and 2 only.
			using(Graphics g = CreateGraphics())
			{
				// DPI below 192 gives factor 1, so 96 gives 1 and 192 gives 2.
				Program.DpiFactor = g.DpiX < 192 ? 1 : 2;
			}
			ImageCacheHelper.DpiFactor = Program.DpiFactor;
			// The board is four tiles wide; 60-pixel tiles at factor 1 give 240.
			int width = ImageCacheHelper.GetImage(1).Width * 4;
			_gameHost = new GameHost();
			_gameHost.DpiFactor = Program.DpiFactor;
			_gameHost.Bounds = new Rectangle(0, 0, width, width);
			_gameHost.Turn += new EventHandler(GameHost_Turn);
			_gameHost.Victory += new EventHandler(GameHost_Victory);
			_lblState = new Label();
			_lblState.Bounds = new Rectangle(0, width, width, (int)(16 * Program.DpiFactor));
			_lblState.TextAlign = ContentAlignment.MiddleCenter;
			_adPanel = new AdPanel();
			// At factor 1 the label is 16 and the panel 80 pixels high, so the client area is 240
			// × 336.
			_adPanel.Bounds = new Rectangle(0, _lblState.Bottom, width, (int)(80 * Program.DpiFactor));
			// The board is added only once InitBoard has filled it.
			NewGame();
			Controls.Add(_gameHost);
			Controls.Add(_lblState);
			Controls.Add(_adPanel);
			ClientSize = new Size(width, _adPanel.Bottom);
			// The first banner is asked for once the address is known.
			Advertising.AppId = AdAppId;
			Advertising.ImageBannerReceived += new EventHandler<AdvertisingImageEventArgs>(Advertising_ImageBannerReceived);
			Advertising.TextBannerReceived += new EventHandler<AdvertisingTextEventArgs>(Advertising_TextBannerReceived);
			Util.IpUpdated += new EventHandler<IpUpdatedEventArgs>(Util_IpUpdated);
			// Its IpUpdated event asks for the first banner.
			Util.RequestIp(ProductId);
		}

		protected override void OnClosed(EventArgs e)
		{
			// A new delegate to the same method and target compares equal, so this removes the
			// handler. Otherwise the static events would keep calling this closed form.
			Advertising.ImageBannerReceived -= new EventHandler<AdvertisingImageEventArgs>(Advertising_ImageBannerReceived);
			Advertising.TextBannerReceived -= new EventHandler<AdvertisingTextEventArgs>(Advertising_TextBannerReceived);
			Util.IpUpdated -= new EventHandler<IpUpdatedEventArgs>(Util_IpUpdated);
			base.OnClosed(e);
		}

		//Image and text banners in turn
		private void RequestBanner()
		{
			if(_textBannerNext)
			{
				Advertising.GetTextBannerAsync();
			}
			else
			{
				Advertising.GetImageBannerAsync();
			}
			// Flipped after each request, so the kinds alternate.
			_textBannerNext = !_textBannerNext;
		}

		//The events below come on the threads of the web requests.
		private void Util_IpUpdated(object sender, IpUpdatedEventArgs e)
		{
			// BeginInvoke does not wait and runs RequestBanner on the UI thread, so
			// _textBannerNext is only changed there.
			BeginInvoke(new MethodInvoker(RequestBanner));
		}

		private void Advertising_ImageBannerReceived(object sender, AdvertisingImageEventArgs e)
		{
			// Invoke blocks the request's thread until the panel shows the banner. The delegate
			// type picks the image overload.
			Invoke(new ShowImageBannerDelegate(_adPanel.ShowBanner), e.Banner);
		}

		private void Advertising_TextBannerReceived(object sender, AdvertisingTextEventArgs e)
		{
			Invoke(new ShowTextBannerDelegate(_adPanel.ShowBanner), e.Banner);
		}

		private void NewGame()
		{
			_gameHost.InitBoard();
			_gameHost.Mix(MixTurns);
			// Reset before UpdateState, so the label starts at zero.
			_turns = 0;
			_seconds = 0;
			UpdateState();
			// Re-enables the board and timer that victory turned off.
			_gameHost.Enabled = true;
			_gameHost.Invalidate();
			_timer.Enabled = true;
		}

		private void UpdateState()
		{
			_lblState.Text = string.Format("Turns: {0}   Time: {1} s", _turns, _seconds);
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			_seconds++;
			UpdateState();
		}

		private void GameHost_Turn(object sender, EventArgs e)
		{
			_turns++;
			UpdateState();
		}

		private void GameHost_Victory(object sender, EventArgs e)
		{
			// The game is over until the next new game.
			_timer.Enabled = false;
			_gameHost.Enabled = false;
			ScoreRecord record = new ScoreRecord();
			// The name stored last time is offered as the default.
			record.Name = AskName(Program.Settings["Name"]);
			record.Time = _seconds;
			record.Turns = _turns;
			// A record that ranks below the tenth is dropped by Add, but the table is still saved.
			Program.HighScores.Add(record);
			Program.HighScores.Save();
			Program.Settings["Name"] = record.Name;
			Program.Settings.Save();
			ShowScores();
		}

		private string AskName(string name)
		{
			using(Form dialog = new Form())
			{
				TextBox txtName = new TextBox();
				Button btnOk = new Button();
				dialog.Text = "You won! Your name:";
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ClientSize = new Size(200, 62);
				txtName.Bounds = new Rectangle(8, 8, 184, 20);
				txtName.Text = name;
				btnOk.Bounds = new Rectangle(117, 34, 75, 23);
				btnOk.Text = "OK";
				btnOk.DialogResult = DialogResult.OK;
				dialog.AcceptButton = btnOk;
				dialog.Controls.Add(txtName);
				dialog.Controls.Add(btnOk);
				// The dialog's result is ignored; the text is returned however the dialog closes.
				dialog.ShowDialog(this);
				return txtName.Text;
			}
		}

		private void ShowScores()
		{
			StringBuilder sb = new StringBuilder();
			int rank = 0;
			foreach(ScoreRecord record in Program.HighScores.Records)
			{
				sb.AppendFormat("{0}. {1}   {2} s   {3} turns\n", ++rank, record.Name, record.Time, record.Turns);
			}
			// A rank still at 0 means the table had no records.
			if(rank == 0)
			{
				sb.Append("No scores yet.");
			}
			MessageBox.Show(sb.ToString(), "Scores");
		}
	}
}
