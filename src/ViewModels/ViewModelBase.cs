/*
 * Supplies the change notification used by the view models. It raises PropertyChanged inside a
 * delegate handed to the dispatcher through BeginInvokeIf, and reads the handlers when that
 * delegate runs.
 */
using System.ComponentModel;
using System.Windows;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            Deployment.Current.Dispatcher.BeginInvokeIf(() => {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
