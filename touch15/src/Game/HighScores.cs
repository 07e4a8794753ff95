using System;
using System.Collections.Generic;
using System.IO;

namespace touch15.Game
{
	/// <summary>
	/// The table of the best ScoreRecords, best first, kept one record a line in a file.
	/// </summary>
	public class HighScores
	{
		public const int MaxCount = 10;

		private List<ScoreRecord> _records = new List<ScoreRecord>();

		private string _path;

		public IList<ScoreRecord> Records
		{
			get
			{
				return _records.AsReadOnly();
			}
		}

		/// <summary>
		/// Places the record before the first one it beats; a record past the tenth drops out.
		/// </summary>
		public void Add(ScoreRecord record)
		{
			int i = 0;
			while(i < _records.Count && !(record > _records[i]))
			{
				i++;
			}
			_records.Insert(i, record);
			if(_records.Count > MaxCount)
			{
				_records.RemoveAt(MaxCount);
			}
		}

		/// <summary>
		/// Reads the table and remembers the path for Save. A missing file is an empty table.
		/// </summary>
		public void Load(string path)
		{
			_path = path;
			_records.Clear();
			if(!File.Exists(path))
			{
				return;
			}
			foreach(string line in File.ReadAllLines(path))
			{
				Add(new ScoreRecord(line));
			}
		}

		public void Save()
		{
			using(StreamWriter sw = new StreamWriter(_path))
			{
				foreach(ScoreRecord record in _records)
				{
					sw.WriteLine(record.ToString());
				}
			}
		}
	}
}
