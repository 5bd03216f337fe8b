using System.ComponentModel;
using System.Windows.Input;

namespace Elsavan.Views.Models
{
    /// <summary>
    /// A menu or settings row: main text, optional sub text, and the command it runs.
    /// </summary>
    public class HeaderAndSubTextOption : INotifyPropertyChanged
    {
        private string _subText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string MainText { get; set; }

        public string SubText
        {
            get { return _subText; }
            set
            {
                _subText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SubText)));
            }
        }

        public ICommand Command { get; set; }
    }
}
