/*
 * Code-behind for a language picker panel that is opened and closed by changing its visibility
 * rather than as a separate window. Each time it becomes visible, it reads the
 * LanguageSettingsViewModel from its DataContext, loads the language list into the combo box and
 * moves keyboard focus into the panel. Each time it is hidden, it resets itself. IsButtonToggled
 * tracks whether the language list toggle is open. When the view model reports a successful save,
 * the combo area is replaced by a restart area.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class LanguageSettings : UserControl
    {
        /// <summary>
        /// Cached on each show. OnApply and OnLanguageClicked use it, so they assume the panel has
        /// been made visible at least once.
        /// </summary>
        private LanguageSettingsViewModel _viewModel;

        public static readonly DependencyProperty IsButtonToggledProperty =
            DependencyProperty.Register("IsButtonToggled", typeof(bool), typeof(LanguageSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty LanguagesProperty = DependencyProperty.Register(
            "Languages", typeof(List<LannoliaLanguage>), typeof(LanguageSettings), new PropertyMetadata(default(List<LannoliaLanguage>)));

        public LanguageSettings()
        {
            InitializeComponent();
            IsVisibleChanged += VisibilityChanged;
            Unloaded += Closed;
        }

        private void Closed(object sender, RoutedEventArgs e)
        {
            HidePopup();
        }

        public List<LannoliaLanguage> Languages
        {
            get => (List<LannoliaLanguage>)GetValue(LanguagesProperty);
            set => SetValue(LanguagesProperty, value);
        }

        public bool IsButtonToggled
        {
            get => (bool)GetValue(IsButtonToggledProperty);
            set => SetValue(IsButtonToggledProperty, value);
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding from any path passes through here, because setting Visibility to Hidden
            // raises IsVisibleChanged. As a result, the next show always starts with the combo
            // area and the toggle closed.
            if ((bool)e.NewValue == false)
            {
                HidePopup();
                return;
            }
            _viewModel = DataContext as LanguageSettingsViewModel;
            Languages = _viewModel.GetLanguages();

            LanguagesCombobox.ItemsSource = Languages;
            LanguagesCombobox.IsDropDownOpen = false;

            // The panel is made focusable and focused first. Focus then goes to CancelButton and
            // moves one step forward, so it lands on the element that follows CancelButton in tab
            // order.
            Focusable = true;
            IsTabStop = true;
            Focus();
            
            Keyboard.Focus(CancelButton);
            CancelButton.Focus();
            CancelButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void OnCancelClicked(object sender, MouseButtonEventArgs e)
        {
            HidePopup();
        }

        private void OnKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Only hides the panel. The reset in HidePopup still runs, through
                // VisibilityChanged.
                Visibility = Visibility.Hidden;
            }
        }

        private void OnToggleClicked(object sender, RoutedEventArgs e)
        {
            IsButtonToggled = !IsButtonToggled;
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            // On false, the panel is left unchanged, with the combo area still showing.
            var translationAreAvailable = _viewModel.SaveSettings();
            if (translationAreAvailable)
            {
                // We don't want to show the 'apply' button in our component since we're already displaying the restart button.
                IsButtonToggled = false;
                ComboContent.Visibility = Visibility.Hidden;
                RestartGrid.Visibility = Visibility.Visible;
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            HidePopup();
        }

        private void HidePopup()
        {
            IsButtonToggled = false;
            Visibility = Visibility.Hidden;
            RestartGrid.Visibility = Visibility.Hidden;
            ComboContent.Visibility = Visibility.Visible;
        }

        private void OnLanguageClicked(object sender, MouseButtonEventArgs e)
        {
            // item is null if the sender is not a Grid or its DataContext is not a
            // LannoliaLanguage. It is passed to the view model as is.
            var item = (sender as Grid)?.DataContext as LannoliaLanguage;
            IsButtonToggled = false;
            _viewModel.SelectLanguage(item);
        }
    }
}
