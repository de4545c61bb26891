/*
 * Code-behind for the photo editor page, which talks to the view model through the MVVM Light
 * messenger. While loaded, it listens for bool messages with the token "can_adjust" to toggle the
 * apply and save buttons and the progress bar. The buttons themselves send plain string messages.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight.Messaging;
using Lomolizer2.ViewModel;

namespace Lomolizer2
{
    public partial class PhotoEditorView : PhoneApplicationPage
    {
        public PhotoEditorView()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<bool>(this, "can_adjust", message =>
            {
                ChangeAppBarEditEnabled(message);
            });
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering on unload stops messages from reaching a page that is no longer shown.
            Messenger.Default.Unregister<bool>(this, "can_adjust");
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // The back key cancels a running job; the navigation back goes on.
            ViewModelLocator.PhotoEditorStatic.BackKeyPressCommand.Execute(null);
        }

        private void AppBarApply_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send("apply_button_click");
        }

        private void AppBarSave_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send("save_button_click");
        }

        private void ChangeAppBarEditEnabled(bool message)
        {
            // The buttons are taken by position, so this depends on apply being first and save
            // second in the page's app bar.
            ApplicationBarIconButton ApplyButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            ApplicationBarIconButton SaveButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;

            // While editing is blocked, the progress bar runs indeterminate.
            progress.IsIndeterminate = !message;

            ApplyButton.IsEnabled = message;
            SaveButton.IsEnabled = message;
        }
    }
}
