/*
 * A bindable view model for the CarouselView plugin. It holds a collection of views as the item
 * source, the selected item, and commands for position selection and scrolling. PropertyChanged is
 * raised only when ItemsSource or SelectedItem is replaced, so bound controls pick up the new
 * value.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CarouselView.FormsPlugin.Abstractions;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ScrolledEventArgs = CarouselView.FormsPlugin.Abstractions.ScrolledEventArgs;

namespace com.weldavan.client
{
    public class WelcomeViewModel : INotifyPropertyChanged
    {
        private readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public WelcomeViewModel()
        {
            // Starts with an empty collection instead of null; views added to it later are
            // reported by the collection's own change events, not by this class.
            ItemsSource = new ObservableCollection<View>();

            ScrolledCommand = new Command<ScrolledEventArgs>((e) =>
            {
            });
        }

        private ObservableCollection<View> _itemsSource;

        /// <summary>
        /// 图片资源
        /// </summary>
        public ObservableCollection<View> ItemsSource
        {
            get => _itemsSource;
            set
            {
                // Replacing the whole collection raises the event even when the new value is the
                // same instance.
                _itemsSource = value;
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        private object _selectedItem;

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// 选择图片命令
        /// </summary>
        public Command<PositionSelectedEventArgs> PositionSelectedCommand { get; set; }

        /// <summary>
        /// 图片滚动命令
        /// </summary>
        public Command<ScrolledEventArgs> ScrolledCommand { get; protected set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the call is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
