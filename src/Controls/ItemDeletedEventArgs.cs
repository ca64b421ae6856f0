/*
 * Event argument types that hand handlers either a removed contents item or a contents list in its
 * new order; their internal constructors mean only this assembly creates them.
 */
using System;
using System.Collections.Generic;
using NORROVIO.ScoreCenter.Models;

namespace NORROVIO.ScoreCenter.Controls
{
  public class ItemDeletedEventArgs : EventArgs
  {
    public ContentsItem DeletedItem { get; set; }

    internal ItemDeletedEventArgs(ContentsItem item)
    {
      DeletedItem = item;
    }
  }

  public class ListReorderedEventArgs : EventArgs
  {
    public List<ContentsItem> ReorderedList { get; set; }

    internal ListReorderedEventArgs(List<ContentsItem> list)
    {
      ReorderedList = list;
    }
  }
}
