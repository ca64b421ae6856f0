/*
 * Shows a header and a list box of either cards or filters, depending on Mode, and reports the
 * first selection made. Mode has to be set before the template is applied, because OnApplyTemplate
 * picks the header text and item template from it. Containers collects the header and the
 * generated item containers, so the selector can animate them.
 */
using NORROVIO.ScoreCenter.Localization;
using NORROVIO.ScoreCenter.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace NORROVIO.ScoreCenter.Controls
{
    public class CardSelectorPopup : Control
    {
        /// <summary>
        /// OnApplyTemplate gives the list box either this template or CardItemTemplate, according
        /// to Mode.
        /// </summary>
        public static readonly DependencyProperty FilterItemTemplateProperty =
    DependencyProperty.Register("FilterItemTemplate", typeof(DataTemplate), typeof(CardSelectorPopup), new PropertyMetadata(null));

        public static readonly DependencyProperty CardItemTemplateProperty =
    DependencyProperty.Register("CardItemTemplate", typeof(DataTemplate), typeof(CardSelectorPopup), new PropertyMetadata(null));

        
        #region Fields (2)

        private List<FrameworkElement> _containers;
        private ListBox _listBox;
        private ContentControl _header;
        public event EventHandler<SelectedItemChangedEventArgs> SelectionChanged;
        #endregion Fields

        public CardSelector.Mode Mode
        {
            get;
            set;
        }


        #region Properties (2)


        public DataTemplate FilterItemTemplate
        {
            get { return (DataTemplate)GetValue(FilterItemTemplateProperty); }
            set { SetValue(FilterItemTemplateProperty,value); }
        }

        public DataTemplate CardItemTemplate
        {
            get { return (DataTemplate)GetValue(CardItemTemplateProperty); }
            set { SetValue(CardItemTemplateProperty, value); }
        }

        #endregion Properties

        #region Constructors (1)

        public CardSelectorPopup()
        {
            this.DefaultStyleKey = typeof(CardSelectorPopup);
        }
        #endregion Constructors

        #region Methods (2)

        // Public Methods (1) 

        public override void OnApplyTemplate()
        {
            _header = base.GetTemplateChild("Header") as ContentControl;
            _listBox = base.GetTemplateChild("ListSelector") as ListBox;
            _listBox.SelectionChanged += _listBox_SelectionChanged;
            if (this.Mode == CardSelector.Mode.Filters)
            {
                _header.Content = StringLibrary.LabelCardFilterHeader;
                _listBox.ItemTemplate = FilterItemTemplate;
            }
            else
            {
                _header.Content = StringLibrary.LabelCardSelectionHeader;
                _listBox.ItemTemplate = CardItemTemplate;
            }
        }

        /// <summary>
        /// An index of -1 means the selection was cleared and is ignored. On a real pick, the
        /// handler unsubscribes before raising, so later selection changes are not reported.
        /// </summary>
        void _listBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_listBox.SelectedIndex != -1)
            {
                _listBox.SelectionChanged -= _listBox_SelectionChanged;
                SafeRaise.Raise(SelectionChanged, this, () => new SelectedItemChangedEventArgs(_listBox.SelectedItem));
            }
        }



        #endregion Methods

        #region Primative Properties (1)

        /// <summary>
        /// Built once on first read and then cached: the header followed by one container per item,
        /// in list order. An item whose container has not been generated adds null, and the list is
        /// not rebuilt when the items change.
        /// </summary>
        public List<FrameworkElement> Containers
        {
            get
            {
               if (_containers == null)
               {
                    _containers = new List<FrameworkElement>();
                    _containers.Add(_header);

                   for (int i = 0; i < _listBox.Items.Count; i++)
                   {
                       FrameworkElement container = _listBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                       _containers.Add(container);
                   }
               }

               return _containers;
            }
        }




        #endregion Primative Properties

    }
}
