/*
 * Represents one group of the tracker list: the ColumnCollection items are the group's rows, and
 * the header supplies the group title, background and spacing. DraftRound keeps its own
 * PropertyChanged event for these header properties and raises it through the dispatcher's
 * BeginInvokeIf. Rows are built once in the constructor, and Update then reuses existing items by
 * position so the collection changes in place instead of being rebuilt.
 */
using System.Collections.ObjectModel;
using System.Windows;
using NORROVIO.ScoreCenter.Models;
using NORROVIO.ScoreCenter.ViewModels;
using System.Windows.Media;
using NORROVIO.ScoreCenter.Common;
using System;
using System.ComponentModel;

namespace NORROVIO.ScoreCenter.Controls
{
	public class DraftRound : ObservableCollection<ColumnCollection>
	{
		private bool _isFirstHeader;

		public event PropertyChangedEventHandler PropertyChanged;

		private TrackerRowHeader _header;
		public TrackerRowHeader TrackerRowHeader
		{
			get
			{
				return _header;
			}
			set
			{
				if (value != _header)
				{
					_header = value;
					// Key and Background both read the header, so both are announced; Margin
					// depends only on the flag fixed at construction.
					RaisePropertyChanged("Key");
					RaisePropertyChanged("Background");
				}
			}
		}

		public string Key
		{
			get
			{
				return TrackerRowHeader.Headline;
			}
		}

		public Brush Background
		{
			get
			{
				if (!string.IsNullOrEmpty(TrackerRowHeader.BackgroundColor))
				{
					return new SolidColorBrush(TrackerRowHeader.BackgroundColor.HexToColor());
				}

				return new SolidColorBrush(Colors.Transparent);
			}
		}

		public Thickness Margin
		{
			get
			{
				if (_isFirstHeader)
				{
					return new Thickness(12, 0, 24, 0);
				}
				// Every group except the first gets 30 extra units of space above it.
				return new Thickness(12, 30, 24, 0);
			}
		}

		public DraftRound(TrackerRowHeader trh, bool isFirstHeader)
		{
			this.TrackerRowHeader = trh;
			_isFirstHeader = isFirstHeader;
			foreach (var row in trh.Rows)
			{
				Add(CreateColumnCollection(row));
			}
		}

		public void Update(TrackerRowHeader newHeader)
		{
			this.TrackerRowHeader = newHeader;
			// Example: with five items and three new rows, items 0 to 2 are updated, nothing is
			// added, and the loop below removes index 3 twice; removing at the new count always
			// takes the last surplus item.
			for (int i = 0; i < newHeader.Rows.Count; i++)
			{
				if (i > this.Count - 1)
				{
					this.Add(CreateColumnCollection(newHeader.Rows[i]));
				}
				else
				{
					this[i].Update(newHeader.Rows[i]);
				}
			}

			while (this.Count > newHeader.Rows.Count)
			{
				this.RemoveAt(newHeader.Rows.Count);
			}
		}

		private ColumnCollection CreateColumnCollection(TrackerRow row)
		{
			// Absent columns stay null on the new object, and Url is only ever set here.
			var cc = new ColumnCollection
			{
				Url = row.Link
			};
			if (row.Columns.Count > 0)
				cc.Column0 = row.Columns[0];
			if (row.Columns.Count > 1)
				cc.Column1 = row.Columns[1];
			if (row.Columns.Count > 2)
				cc.Column2 = row.Columns[2];
			if (row.Columns.Count > 3)
				cc.Column3 = row.Columns[3];
			if (row.Columns.Count > 4)
				cc.Column4 = row.Columns[4];
			if (row.Columns.Count > 5)
				cc.Column5 = row.Columns[5];
			if (row.Columns.Count > 6)
				cc.Column6 = row.Columns[6];

			return cc;
		}

		private void RaisePropertyChanged(string propertyName)
		{
			Deployment.Current.Dispatcher.BeginInvokeIf(() =>
			{
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			});
		}
	}
}
