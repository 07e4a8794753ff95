/*
 * Runs a 4x4 sliding-tile puzzle on a panel, with GameMap holding tiles by [column,row] and one
 * null cell whose position EmptyPlace tracks. InitBoard must run before Mix so that EmptyPlace is
 * valid. A drag has three stages: mouse down picks a tile next to the gap, mouse move slides its
 * drawing, and mouse up commits the Move or lets it snap back. Each committed move raises Turn,
 * and a solved board raises Victory.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace touch15.Game
{
	public class GameHost: Panel
	{
		public double DpiFactor { get; set; }

		public GameItem[,] GameMap { get; set; }

		public event EventHandler Victory;

		private void OnVictory()
		{
			if(Victory != null)
			{
				Victory(this, EventArgs.Empty);
			}
		}

		public event EventHandler Turn;

		private void OnTurn()
		{
			if(Turn != null)
			{
				Turn(this, EventArgs.Empty);
			}
		}

		public GameHost()
		{
			// All cells start null, and EmptyPlace stays (0,0) until InitBoard runs.
			GameMap = new GameItem[4,4];
		}

		public Point EmptyPlace { get; set; }

		public void Mix(int turns)
		{
			// This is a random walk of the empty cell that steps inward at an edge, so every turn
			// is a legal Move and the result stays reachable from the solved board.
			Random r = new Random();
			for(int i = 0; i < turns; i++)
			{
				//two corner cases					
				if(r.NextDouble() < 0.5)
				{
					//horisontal direction
					if(EmptyPlace.X == 0)
					{
						Move(new Point(EmptyPlace.X + 1, EmptyPlace.Y));
					}
					else if(EmptyPlace.X == 3)
					{
						Move(new Point(EmptyPlace.X - 1, EmptyPlace.Y));
					}
					else if(r.NextDouble() < 0.5)
					{
						Move(new Point(EmptyPlace.X + 1, EmptyPlace.Y));
					}
					else 
					{
						Move(new Point(EmptyPlace.X - 1, EmptyPlace.Y));
					}
				}
				else
				{
					//vertical direction
					if(EmptyPlace.Y == 0)
					{
						Move(new Point(EmptyPlace.X, EmptyPlace.Y + 1));
					}
					else if(EmptyPlace.Y == 3)
					{
						Move(new Point(EmptyPlace.X, EmptyPlace.Y - 1));
					}
					else if(r.NextDouble() < 0.5)
					{
						Move(new Point(EmptyPlace.X, EmptyPlace.Y + 1));
					}
					else 
					{
						Move(new Point(EmptyPlace.X, EmptyPlace.Y - 1));
					}
				}
			}
		}

		/// <summary>
		/// X is the column and Y the row; points outside 0..3 throw IndexOutOfRangeException.
		/// </summary>
		public GameItem this[Point p]
		{
			get
			{
				return GameMap[p.X,p.Y];
			}
			set
			{
				GameMap[p.X,p.Y] = value;
			}
		}

		//Moves cell value to the empty place
		public void Move(Point p1)
		{
			// This runs before CanMove, so passing EmptyPlace reports the empty-cell error.
			if(this[p1] == null)
			{
				throw new ApplicationException("Unable to move empty cell");
			}
			if(!CanMove(p1))
			{
				throw new ApplicationException("Unable to move, only near cells can be moved");
			}
			this[EmptyPlace] = this[p1];
			this[p1] = null;
			EmptyPlace = p1;
		}

		//Check if given cell can be move to Empty
		public bool CanMove(Point p1)
		{
			if(EmptyPlace == p1)
			{
				return false;
			}
			// Only orthogonal neighbours pass: with the gap at (3,3), (3,2) and (2,3) pass, while
			// (2,2) fails both checks.
			if(EmptyPlace.X == p1.X)
			{
				return Math.Abs(p1.Y - EmptyPlace.Y) < 2;
			}
			if(EmptyPlace.Y == p1.Y)
			{
				return Math.Abs(p1.X - EmptyPlace.X) < 2;
			}
			return false;
		}


		//Set Default Game Values
		public void InitBoard()
		{
			//init values
			int n = 0;
			for(int r = 0; r < 4; r++)
			{
				for(int c = 0; c < 4; c++)
				{
					// The bottom-right cell stays empty, and break ends the last inner loop, so
					// tiles 1..15 fill the rest row by row.
					if(r == 3 && c == 3)  //end of matrix
					{
						GameMap[c,r] = null;
						break;
					}
					GameMap[c,r] = new GameItem(++n);
				}
			}
			EmptyPlace = new Point(3,3);
		}

		public bool IsCorrectState()
		{
			int count = 0;
			for(int r = 0; r < 4; r++)
			{
				for(int c = 0; c < 4; c++)
				{
					// Reaching the last cell after 15 matches means solved; that cell itself is
					// not checked.
					if(r == 3 && c == 3) //end of matrix
					{
						return true;
					}
					if(GameMap[c,r] == null || GameMap[c,r].Number != ++count)
					{
						return false;
					}
				}
			}
			return true;
		}

		//helper variable for displaying
		private Point? _movingPoint;
		/// <summary>
		/// _movingPoint is the dragged tile (null when none), _trackPoint is the press pixel, and
		/// _moveValue is the offset subtracted when drawing it. _moveDirection is true for vertical
		/// drags, and _limitDirection is true when the tile lies right of or below the gap.
		/// </summary>
		private Point _trackPoint;
		private Point _moveValue;
		private bool _moveDirection;
		private bool _limitDirection;

		//Generating Image to be drawn
		private Bitmap CreateImage()
		{
			Bitmap image = new Bitmap(this.Width, this.Height);
			using(Graphics g = Graphics.FromImage(image))
			{
				g.Clear(this.BackColor);
				// The tile pitch comes from Width alone and is used for both axes.
				int pw = this.Width / 4;
				for(int row = 0; row < 4; row++)
				{
					for(int col = 0; col < 4; col++)
					{
						if(EmptyPlace.X == col && EmptyPlace.Y == row)
						{
							continue;
						}
						if(_movingPoint != null && _movingPoint.Value.X == col && 
						   _movingPoint.Value.Y == row)
						{
							g.DrawImage(this.GameMap[col,row].Image, col * pw - _moveValue.X, row * pw - _moveValue.Y);				 
						}
						else
						{
							g.DrawImage(this.GameMap[col,row].Image, col * pw, row * pw);
						}
					}
				}            
			}
			return image;
		}

		/// <summary>
		/// Nothing is erased here, because CreateImage clears to BackColor itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//empty method for betting performance
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using(Bitmap image = CreateImage())
			{
				e.Graphics.DrawImage(image, 0, 0);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(_movingPoint != null)
			{
				int pw = this.Width / 4;
				// For the move to commit, the straight-line distance from the press must exceed
				// half a cell, e.g. over 50 px when pw is 100. Otherwise, clearing _movingPoint
				// snaps the tile back.
				int distance = (int)Math.Sqrt((_trackPoint.X - e.X) * (_trackPoint.X - e.X) + 
				                              (_trackPoint.Y - e.Y) * (_trackPoint.Y - e.Y));
				if(distance > pw / 2)
				{
					// Turn fires before the board changes; Victory fires only after Move.
					OnTurn();
					Move(_movingPoint.Value);
					if(IsCorrectState())
					{
						OnVictory();
					}
				}
				_movingPoint = null;
				this.Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(_movingPoint != null)
			{
				int pw = this.Width / 4;
				if(!_moveDirection)
				{
					// The offset is the press minus the current position, clamped to one cell
					// toward the gap. With pw 100 and the tile right of the gap, a press at x 250
					// gives 70 at x 180 but 0 at x 300.
					_moveValue = new Point(_trackPoint.X - e.X, 0);
					if(_limitDirection)
					{
						if(_moveValue.X > pw)
						{
							_moveValue.X = pw;
						}
						if(_moveValue.X < 0)
						{
							_moveValue.X = 0;
						}
					}
					else
					{
						if(_moveValue.X < -pw)
						{
							_moveValue.X = -pw;
						}
						if(_moveValue.X > 0)
						{
							_moveValue.X = 0;
						}
					}
				}
				else
				{
					_moveValue = new Point(0, _trackPoint.Y - e.Y);
					if(_limitDirection)
					{
						if(_moveValue.Y > pw)
						{
							_moveValue.Y = pw;
						}
						if(_moveValue.Y < 0)
						{
							_moveValue.Y = 0;
						}
					}
					else
					{
						if(_moveValue.Y < -pw)
						{
							_moveValue.Y = -pw;
						}
						if(_moveValue.Y > 0)
						{
							_moveValue.Y = 0;
						}
					}
				}
				this.Invalidate();
			}
		}
			
		protected override void OnMouseDown(MouseEventArgs e)
		{
			int pw = this.Width / 4;
			_trackPoint = new Point(e.X, e.Y);
			// Dividing by the pitch gives the cell, and only a neighbour of the gap starts a drag.
			Point pos = new Point(e.X / pw, e.Y / pw);
			if(CanMove(pos))
			{
				_movingPoint = pos;
				_moveValue = Point.Empty;
				if(_movingPoint.Value.X == EmptyPlace.X)
				{
					_limitDirection = _movingPoint.Value.Y > EmptyPlace.Y;
					_moveDirection = true;
				}
				else
				{
					_limitDirection = _movingPoint.Value.X > EmptyPlace.X;
					_moveDirection = false;
				}
				this.Invalidate();
			}
		}
      
	}
}
