/*
 * Holds one high-score entry stored as a name;time;turns line.
 */
using System;

namespace touch15.Game
{
	public struct ScoreRecord
	{
		private string _name;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		private int _time;

		public int Time
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
			}
		}

		private int _turns;

		public int Turns
		{
			get
			{
				return _turns;
			}
			set
			{
				_turns = value;
			}
		}

		/// <summary>
		/// int.Parse throws FormatException on a non-numeric field, and fewer than three fields
		/// throw IndexOutOfRangeException.
		/// </summary>
		public ScoreRecord(string line)
		{
			string[] raw = line.Split(';');
			_name = raw[0];
			_time = int.Parse(raw[1]);
			_turns = int.Parse(raw[2]);
		}

		/// <summary>
		/// A shorter time ranks higher; because &lt; negates &gt;, equal times count as lower.
		/// </summary>
		public static bool operator >(ScoreRecord r1, ScoreRecord r2)
		{
			return r1._time < r2._time;
		}

		public static bool operator <(ScoreRecord r1, ScoreRecord r2)
		{
			return !(r1 > r2);
		}

		public override string ToString()
		{
			return string.Format("{0};{1};{2}", Name, Time, Turns);
		}
	}
}
