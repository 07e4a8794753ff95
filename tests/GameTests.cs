/*
 * Drives the fifteen-puzzle GameHost both through direct calls and through simulated mouse drags.
 * Also checks how HighScores orders, trims, saves and reloads records, and which DPI factors have
 * tile images. The assembly attribute runs tests one at a time, because static state such as
 * ImageCacheHelper.DpiFactor and Advertising.AppId is shared between tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using touch15.Game;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace touch15.Tests
{
	public class GameTests
	{
		//GameHost with its mouse handlers reachable, as a finger drives them
		private class DragHost: GameHost
		{
			/// <summary>
			/// Presses at from, moves to to, and releases there. The flag is cleared just before
			/// release, so it records only an invalidation caused by OnMouseUp.
			/// </summary>
			public void Drag(Point from, Point to)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
				RepaintedOnRelease = false;
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
			}

			public bool RepaintedOnRelease;

			protected override void OnInvalidated(InvalidateEventArgs e)
			{
				RepaintedOnRelease = true;
				base.OnInvalidated(e);
			}
		}

		public GameTests()
		{
			// Every test starts with factor 1; TileImagesComeForFactorOneAndTwoOnly changes it.
			ImageCacheHelper.DpiFactor = 1;
		}

		[Fact]
		public void NewGameHoldsFifteenTilesAndTheGap()
		{
			GameHost host = new GameHost();
			host.InitBoard();
			host.Mix(1000);
			bool[] seen = new bool[16];
			for(int c = 0; c < 4; c++)
			{
				for(int r = 0; r < 4; r++)
				{
					GameItem item = host.GameMap[c,r];
					// A cell is empty exactly when it is the gap.
					Assert.Equal(item == null, host.EmptyPlace == new Point(c, r));
					if(item != null)
					{
						Assert.False(seen[item.Number]);
						seen[item.Number] = true;
					}
				}
			}
			// Every number from 1 to 15 was seen once; index 0 is unused.
			Assert.DoesNotContain(false, new ArraySegment<bool>(seen, 1, 15));
		}

		[Fact]
		public void MovesOnlyTheTilesNextToTheGap()
		{
			GameHost host = new GameHost();
			host.InitBoard();
			Assert.True(host.IsCorrectState());
			// After InitBoard the gap is at (3,3). A diagonal cell, a cell two steps away, and the
			// gap itself all throw.
			Assert.Throws<ApplicationException>(() => host.Move(new Point(2, 2)));
			Assert.Throws<ApplicationException>(() => host.Move(new Point(3, 1)));
			Assert.Throws<ApplicationException>(() => host.Move(new Point(3, 3)));
			host.Move(new Point(3, 2));
			Assert.Equal(new Point(3, 2), host.EmptyPlace);
			// Tile 12 slides down from (3,2) into the old gap.
			Assert.Equal(12, host.GameMap[3,3].Number);
			Assert.False(host.IsCorrectState());
		}

		[Fact]
		public void DragPastHalfACellMovesTheTileAndTheLastMoveWins()
		{
			DragHost host = new DragHost();
			// 240 pixels over four columns gives 60-pixel cells, so half a cell is 30 pixels.
			host.Size = new Size(240, 240);
			host.CreateControl();
			host.InitBoard();
			int turns = 0, victories = 0;
			host.Turn += delegate { turns++; };
			host.Victory += delegate { victories++; };

			// Drags from cell (2,3) by 20 pixels, which is under half a cell. No move happens, but
			// the board is still repainted on release.
			host.Drag(new Point(150, 200), new Point(170, 200));
			Assert.Equal(0, turns);
			Assert.Equal(new Point(3, 3), host.EmptyPlace);
			Assert.True(host.RepaintedOnRelease);

			// A 35-pixel drag passes half a cell, so tile (2,3) slides right into the gap at
			// (3,3).
			host.Drag(new Point(150, 200), new Point(185, 200));
			Assert.Equal(1, turns);
			Assert.Equal(new Point(2, 3), host.EmptyPlace);
			Assert.Equal(0, victories);

			// Cell (0,0) is not next to the gap, so no turn is counted.
			host.Drag(new Point(10, 10), new Point(50, 10));
			Assert.Equal(1, turns);

			// Sliding the tile at (3,3) back left restores the solved board and fires Victory.
			host.Drag(new Point(200, 200), new Point(160, 200));
			Assert.Equal(2, turns);
			Assert.Equal(1, victories);
		}

		[Fact]
		public void HighScoresRankByTimeKeepTenAndSurviveARestart()
		{
			string path = Path.GetTempFileName();
			// GetTempFileName creates the file; deleting it leaves a path that Load treats as an
			// empty table.
			File.Delete(path);
			HighScores scores = new HighScores();
			scores.Load(path);
			Assert.Empty(scores.Records);
			for(int i = 0; i < 12; i++)
			{
				// Name, time and turns: p0 has time 100 and each record is 5 lower, down to p11
				// with 45.
				scores.Add(new ScoreRecord(string.Format("p{0};{1};{2}", i, 100 - i * 5, i)));
			}
			scores.Add(new ScoreRecord("tie;45;1"));
			scores.Save();

			HighScores loaded = new HighScores();
			loaded.Load(path);
			File.Delete(path);
			Assert.Equal(HighScores.MaxCount, loaded.Records.Count);
			Assert.Equal("p11;45;11", loaded.Records[0].ToString());
			// By time, the order is 45 (p11), 45 (tie), then 50 up to 85 (p3) as tenth. p2, p1 and
			// p0 drop out, and the later tie stays behind p11.
			Assert.Equal("tie;45;1", loaded.Records[1].ToString());
			Assert.Equal("p3;85;3", loaded.Records[9].ToString());
		}

		[Fact]
		public void TileImagesComeForFactorOneAndTwoOnly()
		{
			// The private static image cache is replaced with an empty array so images are built
			// again for each factor.
			FieldInfo cache = typeof(ImageCacheHelper).GetField("images", BindingFlags.NonPublic | BindingFlags.Static);
			ImageCacheHelper.DpiFactor = -1;
			// Factor -1 throws.
			Assert.Throws<ApplicationException>(() => ImageCacheHelper.GetImage(1));
			foreach(int factor in new int[] { 1, 2 })
			{
				cache.SetValue(null, new Bitmap[16]);
				ImageCacheHelper.DpiFactor = factor;
				// Images are 60 pixels per factor.
				Assert.Equal(60 * factor, ImageCacheHelper.GetImage(1).Width);
				Assert.Equal(60 * factor, ImageCacheHelper.GetImage(15).Height);
			}
			cache.SetValue(null, new Bitmap[16]);
		}
	}
}
