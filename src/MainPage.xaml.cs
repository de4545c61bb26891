/*
 * Start page that gets a photo from the camera, from the photo chooser, or from a media library
 * token in the query string. In each case it navigates to PhotoEditorView.xaml and sends an
 * InitializePhotoMessage with the photo stream and file name over the messenger, which
 * PhotoEditorViewModel handles synchronously when the message is sent.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Lomolizer2.Messages;
using Microsoft.Xna.Framework.Media;

namespace Lomolizer2
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();

            _cameraCapture = new CameraCaptureTask();
            _photoChooser = new PhotoChooserTask();

            // Both tasks report through EditPhoto, so a captured photo and a chosen one take the
            // same path.
            _cameraCapture.Completed += EditPhoto;
            _photoChooser.Completed += EditPhoto;
        }

        private CameraCaptureTask _cameraCapture;
        private PhotoChooserTask _photoChooser;

        private void TakePhotoTitle_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // Any exception from Show is swallowed, so a failed tap does nothing.
                _cameraCapture.Show();
            }
            catch
            {

            }
        }

        private void BrowsePhotoTitle_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                _photoChooser.Show();
            }
            catch
            {

            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Coming back from the editor leaves the query string unchanged, so returning here
            // stops the token's photo from being opened again.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            var dictionary = NavigationContext.QueryString;

            // A token in the query string names a picture in the media library, which is opened
            // directly in the editor.
            if (dictionary.ContainsKey("token"))
            {
                var library = new MediaLibrary();
                var picture = library.GetPictureFromToken(dictionary["token"]);

                // Navigation happens asynchronously, so the message sent below reaches the view
                // model before the editor page is shown.
                NavigationService.Navigate(new Uri("/PhotoEditorView.xaml", UriKind.Relative));

                {
                    var message = new InitializePhotoMessage();
                    message.PhotoStream = picture.GetImage();
                    message.OriginalFileName = picture.Name;
                    Messenger.Default.Send(message);
                }
            }
        }

        private void EditPhoto(object sender, PhotoResult e)
        {
            // Cancelled or failed tasks are ignored and the page stays as it is.
            if (e.TaskResult == TaskResult.OK)
            {
                // The navigation is queued on the dispatcher, so it runs after this handler
                // returns; the message below is sent first, and the photo is already decoded when
                // the editor page appears.
                Dispatcher.BeginInvoke(
                    () => NavigationService.Navigate(new Uri("/PhotoEditorView.xaml", UriKind.Relative))
                    );

                var message = new InitializePhotoMessage();
                message.PhotoStream = e.ChosenPhoto;
                message.OriginalFileName = e.OriginalFileName;
                Messenger.Default.Send(message);
            }
        }
    }
}
