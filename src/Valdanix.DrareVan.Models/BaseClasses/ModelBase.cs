using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Valdanix.DrareVan.Models.BaseClasses
{
    /// <summary>
    /// Base of models and view models: raises PropertyChanged.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
