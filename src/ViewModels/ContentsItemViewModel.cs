/*
 * Wraps a ContentsItem for binding. For a CheckMark cell, the text of TitleLine2 holds the
 * selection state, with "on" meaning selected. Select flips it and raises Selected. HasChange and
 * ResetChange compare with, and restore, the value captured at construction.
 */
using System;
using System.Windows.Input;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Models;

namespace NORROVIO.ScoreCenter.ViewModels
{
    public class ContentsItemViewModel : ViewModelBase
    {
        private ContentsItem _contentsItem;
        private string _originalTitleLine2;

        /// <summary>
        /// A public delegate field rather than an event, so any holder can replace or invoke it.
        /// </summary>
        public EventHandler Selected;

        public ContentsItemViewModel(ContentsItem item)
        {
            _contentsItem = item;
            _originalTitleLine2 = _contentsItem.TitleLine2;
            SelectCommand = new SimpleCommand(o => Select());
        }

        public void Select()
        {
            if (_contentsItem.CellTypeEnum == CellType.CheckMark)
            {
                // "on" becomes "off", and any other value, null included, becomes "on".
                _contentsItem.TitleLine2 = _contentsItem.TitleLine2 == "on" ? "off" : "on";
                RaisePropertyChanged("IsSelected");
            }
            // Raised for every cell type, not only CheckMark.
            SafeRaise.Raise(Selected, this);
        }

        public ContentsItem ContentsItem
        {
            get { return _contentsItem; }
        }

        public bool IsSelected
        {
            get { return _contentsItem.TitleLine2 == "on"; }
            // Setting the value it already has changes nothing.
            set { if (value != IsSelected) Select(); }
        }

        public ICommand SelectCommand { get; private set; }

        public bool HasChange
        {
            get { return _contentsItem.TitleLine2 != _originalTitleLine2; }
        }

        public void ResetChange()
        {
            _contentsItem.TitleLine2 = _originalTitleLine2;
            RaisePropertyChanged("IsSelected");
        }
    }
}
