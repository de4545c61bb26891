/*
 * Runs the photo editor's view model without a phone: it opens a photo, writes the preview,
 * applies the slider values, writes the preview again and saves. Every step is a messenger send
 * followed by a wait on a semaphore that OnCanAdjust releases whenever a true arrives under the
 * "can_adjust" token, so each wait consumes one release. The saved picture is found afterwards as
 * the newest JPEG in the folder that MEDIA_LIBRARY names, or in the user's Pictures folder when
 * the variable is unset or empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Lomolizer2.Messages;
using Lomolizer2.ViewModel;

namespace Lomolizer2.Example
{
    /// <summary>
    /// Does the phone's part: opens a photo in the editor, writes its previews, then saves it.
    /// Usage: Example PHOTO [BRIGHTNESS CONTRAST NOISE VIGNETTE], the numbers 0 to 10, VIGNETTE
    /// true or false.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Starts at zero, so every Wait in Run blocks until a true "can_adjust" arrives, and each
        /// release lets exactly one Wait through.
        /// </summary>
        private readonly SemaphoreSlim _ready = new SemaphoreSlim(0);

        public static int Main(string[] args)
        {
            // One argument opens the photo and applies the view model's current slider values;
            // five arguments also set the sliders first. Any other count gives exit code 2.
            if (args.Length != 1 && args.Length != 5)
            {
                Console.WriteLine("Usage: Example PHOTO [BRIGHTNESS CONTRAST NOISE VIGNETTE]");
                return 2;
            }

            // Exceptions from Run, such as a missing file or an unparsable number, leave Main
            // uncaught instead of returning an exit code.
            new Program().Run(args);
            return 0;
        }

        private void Run(string[] args)
        {
            // As App.xaml does, then as PhotoEditorView does on Loaded.
            var locator = new ViewModelLocator();
            var editor = locator.PhotoEditor;
            // Registered before the first message is sent, so a true broadcast during the load
            // cannot be missed.
            Messenger.Default.Register<bool>(this, "can_adjust", OnCanAdjust);

            // As MainPage does when the photo chooser returns.
            using (var photo = File.OpenRead(args[0]))
            {
                var message = new InitializePhotoMessage();
                message.PhotoStream = photo;
                message.OriginalFileName = Path.GetFileName(args[0]);
                Messenger.Default.Send(message);
                // Waiting inside the using keeps the file open until the editor signals that the
                // load has finished.
                _ready.Wait();
            }
            WritePreview(editor.Preview, "preview.jpg");

            // As the page's sliders and toggle switch would.
            if (args.Length == 5)
            {
                // Int32.Parse and Boolean.Parse throw FormatException on bad text; the 0 to 10
                // range is not checked here.
                editor.Brightness = Int32.Parse(args[1]);
                editor.Contrast = Int32.Parse(args[2]);
                editor.Noise = Int32.Parse(args[3]);
                editor.ApplyVignette = Boolean.Parse(args[4]);
            }

            // With one argument this applies whatever values the view model already holds.
            Messenger.Default.Send("apply_button_click");
            _ready.Wait();
            WritePreview(editor.Preview, "preview-applied.jpg");

            Messenger.Default.Send("save_button_click");
            _ready.Wait();
            // Repeats the media library's folder rule, so the lookup finds the file the save job
            // wrote.
            var library = Environment.GetEnvironmentVariable("MEDIA_LIBRARY");
            if (String.IsNullOrEmpty(library))
                library = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // Last throws InvalidOperationException if the folder holds no JPEG; an older JPEG
            // written later by something else would be reported instead.
            var saved = new DirectoryInfo(library).GetFiles("*.jpg").OrderBy(file => file.LastWriteTimeUtc).Last();
            Console.WriteLine("Saved picture: {0}", saved.FullName);
        }

        private void OnCanAdjust(bool canAdjust)
        {
            if (canAdjust)
            {
                _ready.Release();
            }
        }

        private static void WritePreview(WriteableBitmap preview, string fileName)
        {
            using (var file = File.Create(fileName))
            {
                // Written at full size with orientation 0 and quality 90.
                preview.SaveJpeg(file, preview.PixelWidth, preview.PixelHeight, 0, 90);
            }
            Console.WriteLine("Preview: {0} ({1}x{2})", Path.GetFullPath(fileName), preview.PixelWidth, preview.PixelHeight);
        }
    }
}
