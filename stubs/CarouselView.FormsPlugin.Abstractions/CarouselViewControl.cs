// Stand-in for CarouselView.FormsPlugin (not served by NuGet here): the welcome carousel. Setting
// Position (a swipe) selects that page and runs PositionSelectedCommand.
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public double NewValue { get; set; }
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).OnPositionSelected((int)newValue));

        public static readonly BindableProperty PositionSelectedCommandProperty =
            BindableProperty.Create(nameof(PositionSelectedCommand), typeof(ICommand), typeof(CarouselViewControl), null);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public ICommand PositionSelectedCommand
        {
            get { return (ICommand)GetValue(PositionSelectedCommandProperty); }
            set { SetValue(PositionSelectedCommandProperty, value); }
        }

        /// <summary>
        /// These three are only stored and change nothing in this stub. In the plugin they show the
        /// page dots and the arrows and let scrolling wrap around.
        /// </summary>
        public bool ShowIndicators { get; set; }

        public bool ShowArrows { get; set; }

        public bool InfiniteScrolling { get; set; }

        /// <summary>
        /// The item at Position, or null when the source has no such item.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                int i = 0;
                foreach (var item in ItemsSource ?? new object[0])
                {
                    if (i++ == Position)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        private void OnPositionSelected(int position)
        {
            var args = new PositionSelectedEventArgs { NewValue = position };
            if (PositionSelectedCommand != null && PositionSelectedCommand.CanExecute(args))
            {
                PositionSelectedCommand.Execute(args);
            }
        }
    }
}
