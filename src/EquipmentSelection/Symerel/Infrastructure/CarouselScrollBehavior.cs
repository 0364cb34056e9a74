/*
 * Keeps a horizontal ScrollViewer, whose content is an ItemsControl, scrolled to the carousel
 * position held by EquipmentSymbolsPageViewModel. The view model arrives through DataContext or
 * the ViewModel property; either path stores it in _cachedViewModel and subscribes to its
 * PropertyChanged, while unload, detach or a new context drop that subscription. Changes to
 * CurrentIndex, VisibleCount or the viewer width queue ScrollToIndex, which waits for item
 * containers when needed and sets an offset computed from width, padding and visible count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EquipmentSelection.Symerel.ViewModels;
using Microsoft.Xaml.Behaviors;
using RevitPluginCore.Commands;
using System.Windows.Threading;
using System.ComponentModel;

namespace EquipmentSelection.Symerel.Infrastructure
{
    public class CarouselScrollBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// True only while ScrollToHorizontalOffset runs; ScrollToIndex, DoScroll and the
        /// CurrentIndex handler check it so a scroll cannot start another one.
        /// </summary>
        private bool _isScrolling;
        /// <summary>
        /// The one view model whose PropertyChanged this behavior holds; every unsubscribe goes
        /// through this field, so it must be set whenever a handler is added.
        /// </summary>
        private EquipmentSymbolsPageViewModel _cachedViewModel;

        /// <summary>
        /// Defaults to 3, the same fallback DoScroll uses for values of 0 or less.
        /// </summary>
        public static readonly DependencyProperty VisibleCountProperty =
            DependencyProperty.Register(nameof(VisibleCount), typeof(int), typeof(CarouselScrollBehavior),
                new PropertyMetadata(3, OnVisibleCountChanged));

        public int VisibleCount
        {
            get => (int)GetValue(VisibleCountProperty);
            set => SetValue(VisibleCountProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(EquipmentSymbolsPageViewModel), typeof(CarouselScrollBehavior),
                new PropertyMetadata(null, OnViewModelChanged));

        public EquipmentSymbolsPageViewModel ViewModel
        {
            get => (EquipmentSymbolsPageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
            AssociatedObject.SizeChanged += OnSizeChanged;
            AssociatedObject.DataContextChanged += OnDataContextChanged;

            // DataContextChanged does not fire for a context set before attaching, so the current
            // one is picked up here.
            TrySubscribeToViewModel(AssociatedObject.DataContext);
            EnableClipping();
        }

        protected override void OnDetaching()
        {
            // Unsubscribing first releases the view model's reference to this behavior held
            // through its event handler.
            UnsubscribeFromViewModel();

            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
            AssociatedObject.SizeChanged -= OnSizeChanged;
            AssociatedObject.DataContextChanged -= OnDataContextChanged;

            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Restores the subscription that Unloaded dropped when the element is loaded again.
            TrySubscribeToViewModel(AssociatedObject.DataContext);
            EnableClipping();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromViewModel();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnsubscribeFromViewModel();
            // A null or non-matching new context leaves the behavior with no view model.
            TrySubscribeToViewModel(e.NewValue);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselScrollBehavior behavior)
            {
                behavior.UnsubscribeFromViewModel();
                
                if (e.NewValue is EquipmentSymbolsPageViewModel vm)
                {
                    behavior._cachedViewModel = vm;
                    vm.PropertyChanged += behavior.OnViewModelPropertyChanged;
                    behavior.EnableClipping();
                    behavior.InvokeOnUiThread(behavior.ScrollToIndex, DispatcherPriority.Loaded);
                }
            }
        }

        private void TrySubscribeToViewModel(object context)
        {
            if (context is EquipmentSymbolsPageViewModel vm)
            {
                _cachedViewModel = vm;
                // Assigning ViewModel re-enters OnViewModelChanged when it changes, which
                // subscribes already; the handler is removed before it is added so the view model
                // holds it once either way.
                ViewModel = vm;
                vm.PropertyChanged -= OnViewModelPropertyChanged;
                vm.PropertyChanged += OnViewModelPropertyChanged;
                EnableClipping();
                InvokeOnUiThread(ScrollToIndex, DispatcherPriority.Loaded);
            }
        }

        private void UnsubscribeFromViewModel()
        {
            if (_cachedViewModel != null)
            {
                _cachedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _cachedViewModel = null;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CurrentIndex changes raised while an offset is being applied are ignored so the
            // scroll does not re-enter itself.
            if (e.PropertyName == nameof(EquipmentSymbolsPageViewModel.CurrentIndex) && !_isScrolling)
            {
                InvokeOnUiThread(ScrollToIndex, DispatcherPriority.Loaded);
            }
            else if (e.PropertyName == nameof(EquipmentSymbolsPageViewModel.VisibleCount))
            {
                // When the counts differ, setting the property also runs OnVisibleCountChanged
                // before the steps below.
                if (VisibleCount != _cachedViewModel.VisibleCount)
                    VisibleCount = _cachedViewModel.VisibleCount;

                EnableClipping();
                UpdateCommands();
                InvokeOnUiThread(ScrollToIndex, DispatcherPriority.Loaded);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                EnableClipping();
                // A null view model compares as not greater than 0, so nothing is queued then; at
                // index 0 nothing is queued either, because the offset there is only the left
                // padding and does not depend on width.
                if (_cachedViewModel?.CurrentIndex > 0)
                    InvokeOnUiThread(ScrollToIndex, DispatcherPriority.Loaded);
            }
        }

        private void ScrollToIndex()
        {
            if (_isScrolling || _cachedViewModel == null) return;

            var panel = AssociatedObject.Content;
            // Any other content leaves nothing to scroll by item, and the call does nothing.
            if (panel is not ItemsControl itemsControl) return;

            if (itemsControl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                // The scroll is deferred until containers exist; the handler removes itself on the
                // first ContainersGenerated status so it scrolls once.
                EventHandler statusHandler = null;
                statusHandler = (s, e) =>
                {
                    if (itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        itemsControl.ItemContainerGenerator.StatusChanged -= statusHandler;
                        DoScroll(itemsControl);
                    }
                };
                itemsControl.ItemContainerGenerator.StatusChanged += statusHandler;
                return;
            }

            DoScroll(itemsControl);
        }

        private void DoScroll(ItemsControl itemsControl)
        {
            if (_isScrolling) return;

            double scrollViewerWidth = AssociatedObject.ActualWidth;
            double paddingTotal = itemsControl.Padding.Left + itemsControl.Padding.Right;
            double availableWidth = scrollViewerWidth - paddingTotal;

            // Keeps the division below from using 0 or a negative count.
            int visibleCount = VisibleCount > 0 ? VisibleCount : 3;
            // Each item takes an equal share of the width less a 10-unit gap, floored at 100:
            // width 620 with padding 10 and 10 gives 600 / 3 - 10 = 190, while width 250 without
            // padding gives about 73.3, raised to 100.
            double itemWidth = (availableWidth / visibleCount) - 10;
            itemWidth = Math.Max(100, itemWidth);

            // Offset is index times the slot (item width and its 10-unit gap) plus left padding;
            // index 2 with width 196.7 and padding 10 gives about 423.3.
            double targetOffset = _cachedViewModel.CurrentIndex * (itemWidth + 10);
            targetOffset += itemsControl.Padding.Left;

            // Clearing the flag in finally means an exception from the scroll cannot leave every
            // later scroll blocked.
            _isScrolling = true;
            try
            {
                AssociatedObject.ScrollToHorizontalOffset(targetOffset);
            }
            finally
            {
                _isScrolling = false;
            }
        }

        private void EnableClipping()
        {
            // Property callbacks can run when no viewer is attached.
            if (AssociatedObject == null) return;
            // Items scrolled out of view are not drawn beyond the viewer.
            AssociatedObject.ClipToBounds = true;
        }

        private void UpdateCommands()
        {
            // Only RelayCommand instances are refreshed; other command types are skipped by the
            // cast.
            if (_cachedViewModel != null)
            {
                (_cachedViewModel.ScrollLeftCommand as RelayCommand)?.RaiseCanExecuteChanged();
                (_cachedViewModel.ScrollRightCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Runs only when the value actually changes, whether it is set by binding or copied from
        /// the view model.
        /// </summary>
        private static void OnVisibleCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselScrollBehavior behavior)
            {
                behavior.EnableClipping();
                behavior.UpdateCommands();
                behavior.InvokeOnUiThread(behavior.ScrollToIndex, DispatcherPriority.Loaded);
            }
        }

        private void InvokeOnUiThread(Action action, DispatcherPriority priority = DispatcherPriority.Loaded)
        {
            if (action == null) return;

            // Without an attached viewer it falls back to the calling thread's dispatcher.
            var dispatcher = AssociatedObject?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (dispatcher == null) return;

            // On the dispatcher's own thread the action runs at once and the priority is unused;
            // from another thread it is queued at that priority.
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(priority, action);
        }
    }
}
