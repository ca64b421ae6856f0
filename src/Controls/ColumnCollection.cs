/*
 * Holds up to seven tracker columns of one row as separately bindable properties, Column0 to
 * Column6, plus the row's link in Url. Each column setter raises a change notification only when
 * the new value differs from the current one, so Update can run on every refresh and only changed
 * cells notify the view.
 */
using System.Windows.Controls;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Controls
{
	public class ColumnCollection : ViewModelBase
	{
		public string Url { get; set; }

		private TrackerColumn _column0;
		public TrackerColumn Column0
		{
			get { return _column0; }
			set
			{
				if (value != _column0)
				{
					_column0 = value;
					RaisePropertyChanged("Column0");
				}
			}
		}

		private TrackerColumn _column1;
		public TrackerColumn Column1
		{
			get { return _column1; }
			set
			{
				if (value != _column1)
				{
					_column1 = value;
					RaisePropertyChanged("Column1");
				}
			}
		}

		private TrackerColumn _column2;
		public TrackerColumn Column2
		{
			get { return _column2; }
			set
			{
				if (value != _column2)
				{
					_column2 = value;
					RaisePropertyChanged("Column2");
				}
			}
		}

		private TrackerColumn _column3;
		public TrackerColumn Column3
		{
			get { return _column3; }
			set
			{
				if (value != _column3)
				{
					_column3 = value;
					RaisePropertyChanged("Column3");
				}
			}
		}

		private TrackerColumn _column4;
		public TrackerColumn Column4
		{
			get { return _column4; }
			set
			{
				if (value != _column4)
				{
					_column4 = value;
					RaisePropertyChanged("Column4");
				}
			}
		}

		private TrackerColumn _column5;
		public TrackerColumn Column5
		{
			get { return _column5; }
			set
			{
				if (value != _column5)
				{
					_column5 = value;
					RaisePropertyChanged("Column5");
				}
			}
		}

		private TrackerColumn _column6;
		public TrackerColumn Column6
		{
			get { return _column6; }
			set
			{
				if (value != _column6)
				{
					_column6 = value;
					RaisePropertyChanged("Column6");
				}
			}
		}

		/// <summary>
		/// Copies the row's columns by position: a row with three columns sets Column0 to Column2
		/// and sets Column3 to Column6 to null, so cells left from an earlier, longer row are
		/// cleared. Columns past the seventh are dropped. Url is not touched here, so it keeps the
		/// link given when the object was created.
		/// </summary>
		public void Update(TrackerRow row)
		{
			if (row.Columns.Count > 0)
				Column0 = row.Columns[0];
			else
				Column0 = null;
			if (row.Columns.Count > 1)
				Column1 = row.Columns[1];
			else
				Column1 = null;
			if (row.Columns.Count > 2)
				Column2 = row.Columns[2];
			else
				Column2 = null;
			if (row.Columns.Count > 3)
				Column3 = row.Columns[3];
			else
				Column3 = null;
			if (row.Columns.Count > 4)
				Column4 = row.Columns[4];
			else
				Column4 = null;
			if (row.Columns.Count > 5)
				Column5 = row.Columns[5];
			else
				Column5 = null;
			if (row.Columns.Count > 6)
				Column6 = row.Columns[6];
			else
				Column6 = null;
		}
	}
}
