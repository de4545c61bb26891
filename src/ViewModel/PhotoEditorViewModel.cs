/*
 * Receives its work through the messenger: InitializePhotoMessage loads and rotates a photo,
 * String messages from the app bar request a preview or a save, and NavigationMessage stores or
 * reloads the photo and slider values around deactivation. Every request sets _imageToEdit,
 * allocates _editedImage and _saveWhenDone and then starts the worker; if the worker is still
 * busy, _restartPending makes the completion handler start the new job instead of using the old
 * result. The completion handler runs on the UI thread and either publishes Preview or saves the
 * JPEG, then clears IsInProgress.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using Lomolizer2.Classes.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lomolizer2.Messages;
using GalaSoft.MvvmLight.Messaging;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using ExifLib;
using System.Windows.Resources;
using System.Windows;
using Lomolizer2.Classes.Imaging.Utils;

namespace Lomolizer2.ViewModel
{
    /// <summary>
    /// Edits one photo: a 450-pixel preview is processed for display and a copy of up to 1200
    /// pixels is processed for saving, both on a BackgroundWorker; the copy is saved afterwards.
    /// </summary>
    public class PhotoEditorViewModel : ViewModelBase
    {
        private BackgroundWorker _worker = new BackgroundWorker();
        private ImageProcessor _processor;

        /// <summary>
        /// The rotated source photo; every preview and save starts from it, and it is the only
        /// image stored on deactivation.
        /// </summary>
        private WriteableBitmap _fullsizedOriginal;
        /// <summary>
        /// Preview-sized copy at ThumbnailSize pixels on its longest side, rebuilt by each
        /// Initialize().
        /// </summary>
        private WriteableBitmap _resizedOriginal;
        /// <summary>
        /// Input of the current or next job; the running job keeps the references it was given, so
        /// replacing these fields does not disturb it.
        /// </summary>
        private WriteableBitmap _imageToEdit;
        private WriteableBitmap _editedImage;

        /// <summary>
        /// ImageProcessor subtracts 5 from brightness and contrast, so these defaults leave both
        /// unchanged, while a noise value of 2 becomes a random offset of up to ±20 per channel.
        /// </summary>
        private int _brightness = 5;
        private int _contrast = 5;
        private int _noise = 2;
        private int _vignette = 2;
        private bool _applyVignette = true;

        /// <summary>
        /// Read when a job completes to decide between saving and showing the result.
        /// </summary>
        private bool _saveWhenDone;
        private bool _isInProgress;
        /// <summary>
        /// Set when a job is requested while the worker is busy; only the completion handler starts
        /// that job.
        /// </summary>
        private bool _restartPending;

        public RelayCommand BackKeyPressCommand
        {
            get;
            private set;
        }

        public WriteableBitmap Preview
        {
            get;
            private set;
        }

        /// <summary>
        /// IsInProgress and CanAdjust are always opposites, so the setter raises both properties.
        /// </summary>
        public bool IsInProgress 
        { 
            get
            {
                return _isInProgress;
            }

            set
            {
                _isInProgress = value;
                RaisePropertyChanged("IsInProgress");
                RaisePropertyChanged("CanAdjust");
                // Also broadcast as a bool message with the "can_adjust" token, for listeners that
                // do not bind to this view model.
                Messenger.Default.Send<bool>(CanAdjust, "can_adjust");
            }
        }

        /// <summary>
        /// These setters only store the value and raise no change notification; DoWork reads the
        /// values when the next job starts, so changes show after the next apply.
        /// </summary>
        public int Brightness 
        {
            get
            {
                return _brightness;
            }
            set
            {
                _brightness = value;
            }
        }

        public int Contrast 
        { 
            get
            {
                return _contrast;
            }
            set
            {
                _contrast = value;
            }
        }

        public int Noise
        {
            get
            {
                return _noise;
            }

            set
            {
                _noise = value;
            }
        }

        public int Vignette 
        { 
            get
            {
                return _vignette;
            }
            set
            {
                _vignette = value;
            }
        }

        public bool ApplyVignette 
        { 
            get
            {
                return _applyVignette;
            }
            set
            {
                _applyVignette = value;
            }
        }

        /// <summary>
        /// Longest side of the preview; a 3264x2448 photo gives a 450x337 preview.
        /// </summary>
        public int ThumbnailSize
        {
            get
            {
                return 450;
            }
        }

        public bool CanAdjust
        {
            get
            {
                return !IsInProgress;
            }
        }

        public PhotoEditorViewModel()
        {
            // This instance is the one the DoWork and RunWorkerCompleted handlers are attached to.
            _worker = new BackgroundWorker();
            _processor = new ImageProcessor();
            _worker.WorkerReportsProgress = false;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_worker_RunWorkerCompleted);

            BackKeyPressCommand = new RelayCommand(
                () =>
                {
                    Clear();
                }
            );

            // MainPage sends this message before the editor page loads, so the view model must
            // already exist for the photo to arrive.
            Messenger.Default.Register<InitializePhotoMessage>(
                this,
                (message) =>
                {
                    Initialize(message.PhotoStream, message.OriginalFileName);
                }
            );

            Messenger.Default.Register<NavigationMessage>(
                this,
                (message) =>
                {
                    Navigate(message);
                }
            );

            // Every String message sent to the default messenger arrives here; OnAppBarItemClick
            // acts only on the two button names.
            Messenger.Default.Register<String>(
                this,
                (message) =>
                {
                    OnAppBarItemClick(message);
                }
            );
        }

        private void Initialize(Stream photoStream, String originalFileName)
        {
            var bitmap = new BitmapImage();
            // SetSource decodes the whole stream and leaves it read to the end, so it is rewound
            // below before the EXIF header is parsed.
            bitmap.SetSource(photoStream);
            _fullsizedOriginal = new WriteableBitmap(bitmap);

            // When rotate the image, the dimension is also changed.
            // For example, rotate 90 degree will change the width/height.

            photoStream.Position = 0;
            var info = ExifReader.ReadJpeg(photoStream, originalFileName);
            var orientation = 0;

            // Only these four orientations set a rotation; any other value leaves orientation at
            // 0, and the bitmap is used as decoded.
            switch (info.Orientation)
            {
                case ExifOrientation.TopLeft:
                case ExifOrientation.Undefined: orientation = 0; break;
                case ExifOrientation.RightTop: orientation = 90; break;
                case ExifOrientation.BottomRight: orientation = 180; break;
                case ExifOrientation.LeftBottom: orientation = 270; break;
            }

            if (orientation > 0)
            {
                _fullsizedOriginal = _fullsizedOriginal.Rotate(orientation);
            }

            // Builds the preview and starts a preview job with the current slider values.
            Initialize();
        }

        private void Navigate(NavigationMessage message)
        {
            var state = PhoneApplicationService.Current.State;
            var settings = IsolatedStorageSettings.ApplicationSettings;

            if (message.TypeOfNavigation == NavigationMessage.NavigationType.Deactivate)
            {
                // Nothing is stored while no photo is loaded; the pixels go to
                // IsolatedStorageSettings in ImageSerializer's format, which takes 4 bytes per
                // pixel, so a 2000x1500 photo takes 12,000,004 bytes.
                if (_fullsizedOriginal == null)
                    return;

                // Save the original pixels;
                settings["ImageBuffer"] = ImageSerializer.WriteableBitmapToByteArray(_fullsizedOriginal);

                // Save the state of the values from UI controls. (Stored in memory)
                state["Brightness"] = Brightness;
                state["Contrast"] = Contrast;
                state["Noise"] = Noise;
                state["Vignette"] = Vignette;
                state["ApplyVignette"] = ApplyVignette;
            }
            else if (message.TypeOfNavigation == NavigationMessage.NavigationType.Activate)
            {
                // Only the full-size original is stored; the preview and the edited result are
                // rebuilt from it by Initialize() below.
                if (settings.Contains("ImageBuffer"))
                {
                    _fullsizedOriginal = ImageSerializer.ByteArrayToWriteableBitmap((byte[])settings["ImageBuffer"]);
                }

                // Each value is reloaded only if its key exists, so missing keys keep the current
                // values.
                if (state.ContainsKey("Brightness")) 
                {
                    _brightness = (int)state["Brightness"];
                }

                if (state.ContainsKey("Contrast"))
                {
                    _contrast = (int)state["Contrast"];
                }

                if (state.ContainsKey("Noise"))
                {
                    _noise = (int)state["Noise"];
                }

                if (state.ContainsKey("Vignette"))
                {
                    _vignette = (int)state["Vignette"];
                }

                if (state.ContainsKey("ApplyVignette"))
                {
                    _applyVignette = (bool)state["ApplyVignette"];
                }

                // With no picture saved there is nothing to show, and the editor stays as it is.
                if (_fullsizedOriginal != null)
                {
                    Initialize();
                }
            }
        }

        private void OnAppBarItemClick(String message)
        {
            // The comparison ignores case, and any other text is ignored.
            if(message.Equals("apply_button_click",StringComparison.OrdinalIgnoreCase))
            {
                AdjustResized();
            }
            else if(message.Equals("save_button_click",StringComparison.OrdinalIgnoreCase))
            {
                AdjustFullSized();
            }
        }

        private void Clear()
        {
            // CancelAsync only sets CancellationPending; ApplyEffect stops after the current row,
            // and the job then completes as cancelled, so neither a preview nor a saved file comes
            // from it.
            if (_worker.IsBusy && !_worker.CancellationPending)
            {
                _worker.CancelAsync();
            }

            // A job still waiting for a cancelled one to end is dropped too.
            _restartPending = false;
            // The originals are kept; only the displayed preview is cleared.
            Preview = null;
            RaisePropertyChanged("Preview");
        }

        private void Initialize()
        {
            // Resize to fit thumbnail size.
            var newSize = GetResizedDimension(ThumbnailSize, _fullsizedOriginal.PixelWidth, _fullsizedOriginal.PixelHeight);
            // Bilinear resize to the size from GetResizedDimension; the sliders are then applied
            // to this copy.
            _resizedOriginal = _fullsizedOriginal.Resize(newSize[0], newSize[1], WriteableBitmapExtensions.Interpolation.Bilinear);

            AdjustResized();
        }

        #region Image Adjustment
        private void AdjustResized()
        {
            // The preview job reads _resizedOriginal directly, because ApplyEffect only reads its
            // input and writes into _editedImage.
            _imageToEdit = _resizedOriginal;
            _saveWhenDone = false;
            AdjustImage();
        }

        private void AdjustFullSized()
        {
            IsInProgress = true;
            // 1200x1200 seems to be a max limit for WP 7.1
            var newSize = GetResizedDimension(1200, _fullsizedOriginal.PixelWidth, _fullsizedOriginal.PixelHeight);
            // A new copy with 1200 pixels on the longest side, made on each save; for example,
            // 3264x2448 becomes 1200x900.
            _imageToEdit = _fullsizedOriginal.Resize(newSize[0], newSize[1], WriteableBitmapExtensions.Interpolation.Bilinear);
            _saveWhenDone = true;
            AdjustImage();
        }

        private void AdjustImage()
        {
            // Allocated before the busy check, so a job started later writes into a bitmap sized
            // like the latest _imageToEdit.
            _editedImage = new WriteableBitmap(_imageToEdit.PixelWidth, _imageToEdit.PixelHeight);

            IsInProgress = true;
            // RunWorkerAsync throws if a job is still running, such as a cancelled one that has
            // not ended yet, so the new job then starts when it ends.
            if (_worker.IsBusy)
            {
                _restartPending = true;
                return;
            }
            // The worker runs the job on a background thread; IsInProgress stays true until
            // RunWorkerCompleted clears it.
            _worker.RunWorkerAsync();
        }
        #endregion

        #region Save
        private void SaveToPictureLibrary()
        {
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            // The name has one-second resolution; two saves in the same second share it, and the
            // earlier file is deleted first.
            var fileName = String.Format("Lomolizer_{0}.jpg", DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss"));
            Stream jpegStream = null;

            if (userStore.FileExists(fileName))
                userStore.DeleteFile(fileName);

            jpegStream = userStore.CreateFile(fileName);

            // Arguments 0 and 100 are the orientation and the JPEG quality, and the size is the
            // bitmap's own size.
            _editedImage.SaveJpeg(jpegStream, _editedImage.PixelWidth, _editedImage.PixelHeight, 0, 100);
            jpegStream.Close();

            MediaLibrary media = new MediaLibrary();
            // The finished file is reopened from its start and handed to the media library under
            // the same name.
            jpegStream = userStore.OpenFile(fileName, FileMode.Open);
            media.SavePicture(fileName, jpegStream);
            jpegStream.Close();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Scales so the longer side equals longestSideLength and keeps the aspect ratio with
        /// integer division; squares take the portrait branch, and smaller photos are scaled up, so
        /// 800x600 with 1200 becomes 1200x900.
        /// </summary>
        private int[] GetResizedDimension(int longestSideLength, int originalWidth, int originalHeight)
        {
            int[] size = new int[2];

            if (originalWidth > originalHeight)
            {
                // Landscape
                size[0] = longestSideLength;
                size[1] = originalHeight * longestSideLength / originalWidth;
            }
            else
            {
                // Portrait
                size[1] = longestSideLength;
                size[0] = originalWidth * longestSideLength / originalHeight;
            }

            return size;
        }
        #endregion

        #region BackgroundWorker
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // The slider values are passed by value, so each job uses the values it read when it
            // started.
            _processor.ApplyEffect(worker, _imageToEdit, _editedImage
                , Brightness
                , Contrast
                , Noise
                , Vignette
                , ApplyVignette);

            // A cancelled job is marked so for RunWorkerCompleted, which then saves nothing.
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// The restarted job uses the _imageToEdit, _editedImage and _saveWhenDone of the latest
        /// request, and IsInProgress stays true until that job completes.
        /// </summary>
        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The job asked for while this one was still running starts now, and this result is
            // dropped.
            if (_restartPending)
            {
                _restartPending = false;
                _worker.RunWorkerAsync();
                return;
            }

            // When the job fails or is cancelled, the previous preview stays; a failure is shown.
            if (e.Error == null && !e.Cancelled)
            {
                if (_saveWhenDone)
                {
                    // The phone lets only the UI thread, where this handler runs, read and encode
                    // the bitmap, so the JPEG is saved here.
                    try
                    {
                        SaveToPictureLibrary();
                        MessageBox.Show("编辑的照片已保存至媒体库!");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // The same bitmap object is reused only until the next AdjustImage replaces
                    // _editedImage.
                    Preview = _editedImage;
                    RaisePropertyChanged("Preview");
                }
            }
            else if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }

            // Reached on every path except a restart, so adjusting becomes possible again only
            // after the last queued job.
            IsInProgress = false;
        }
        #endregion
    }
}
