/*
 * Drives the photo editor's jobs the way the pages do, through messenger sends and the editor's
 * properties and commands, and checks the resulting previews, saved files and restored state. The
 * constructor redirects MEDIA_LIBRARY to a fresh temporary folder, clears the in-memory settings
 * and phone state, and builds the editor from a new locator. Each job is awaited through
 * WaitForJob, which waits up to a minute for a semaphore that a true "can_adjust" broadcast
 * releases. UiThread stands in for a busy UI thread by queueing posted callbacks until the test
 * runs them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using Lomolizer2.Messages;
using Lomolizer2.ViewModel;
using Microsoft.Phone.Shell;
using Xunit;

namespace Lomolizer2.Tests
{
    /// <summary>
    /// The editor's jobs, driven through the locator and the messenger as the pages drive them.
    /// All of them share Messenger.Default and the locator's statics, so they live in one class
    /// and never run in parallel.
    /// </summary>
    public class EditorJobTests : IDisposable
    {
        private readonly SemaphoreSlim _ready = new SemaphoreSlim(0);
        /// <summary>
        /// Only the name is chosen here; the folder exists only once a save creates it, which is
        /// why Dispose checks for it first.
        /// </summary>
        private readonly string _library = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly PhotoEditorViewModel _editor;

        public EditorJobTests()
        {
            // The variable is process-wide, so it must be set before any save job runs.
            Environment.SetEnvironmentVariable("MEDIA_LIBRARY", _library);
            IsolatedStorageSettings.ApplicationSettings.Clear();
            PhoneApplicationService.Current.State.Clear();

            new ViewModelLocator();
            // Cleanup runs while a locator exists, and the editor is then taken from a locator
            // created afterwards, just as the tombstoning test below does.
            ViewModelLocator.Cleanup();
            _editor = new ViewModelLocator().PhotoEditor;
            Messenger.Default.Register<bool>(this, "can_adjust", OnCanAdjust);
        }

        public void Dispose()
        {
            // Without this, the handlers of earlier test instances would keep receiving
            // "can_adjust" messages.
            Messenger.Default.Unregister(this);
            if (Directory.Exists(_library))
                Directory.Delete(_library, true);
        }

        [Fact]
        public void LoadingAPhotoGivesAProcessedPreviewOf450Pixels()
        {
            // The long side of the preview becomes 450 and the short side keeps the ratio: 900x600
            // gives 450x300.
            Open(MakeJpeg(900, 600));

            var original = new BitmapImage();
            original.SetSource(MakeJpeg(900, 600));
            var resized = new WriteableBitmap(original).Resize(450, 300, WriteableBitmapExtensions.Interpolation.Bilinear);

            Assert.Equal(450, _editor.Preview.PixelWidth);
            Assert.Equal(300, _editor.Preview.PixelHeight);
            // The plain resize shows what scaling alone gives, so a difference proves that the
            // preview was also processed.
            Assert.NotEqual(resized.Pixels, _editor.Preview.Pixels);
        }

        [Fact]
        public void ExifOrientation6IsTurnedUpright()
        {
            // The file is 40x20 with orientation 6 (turn 90 degrees clockwise).
            Open(File.OpenRead("orientation6.jpg"));

            // Turned upright, the 40x20 photo becomes 20x40, and with its long side at 450 it
            // gives 225x450.
            Assert.Equal(225, _editor.Preview.PixelWidth);
            Assert.Equal(450, _editor.Preview.PixelHeight);
        }

        [Fact]
        public void ApplyUsesTheNewSliderValues()
        {
            Open(MakeJpeg(600, 400));
            var first = _editor.Preview;

            _editor.Brightness = 10;
            Messenger.Default.Send("apply_button_click");
            WaitForJob();

            Assert.NotSame(first, _editor.Preview);
            // Mean averages R, G and B over all pixels; brightness 10 must raise it by more than
            // 20 levels.
            Assert.True(Mean(_editor.Preview) > Mean(first) + 20);
        }

        [Fact]
        public void SaveWritesAJpegOfAtMost1200PixelsToTheMediaLibrary()
        {
            // The long side of a saved picture is capped at 1200, so 1600x1000 becomes 1200x750.
            Open(MakeJpeg(1600, 1000));

            Messenger.Default.Send("save_button_click");
            WaitForJob();

            var saved = new BitmapImage();
            // Single also asserts that exactly one file was written.
            using (var file = File.OpenRead(Directory.GetFiles(_library).Single()))
            {
                saved.SetSource(file);
            }
            var pixels = new WriteableBitmap(saved);
            Assert.Equal(1200, pixels.PixelWidth);
            Assert.Equal(750, pixels.PixelHeight);
        }

        [Fact]
        public void TombstoningKeepsThePhotoAndTheSliderValues()
        {
            Open(MakeJpeg(600, 400));
            _editor.Brightness = 7;
            _editor.Contrast = 3;
            _editor.Noise = 9;
            _editor.ApplyVignette = false;

            // The old editor stores its state on Deactivate; the constructor cleared that state,
            // so only this test's values can be restored after Cleanup and a new locator.
            Messenger.Default.Send(new NavigationMessage(NavigationMessage.NavigationType.Deactivate));
            ViewModelLocator.Cleanup();
            var restored = new ViewModelLocator().PhotoEditor;
            Messenger.Default.Send(new NavigationMessage(NavigationMessage.NavigationType.Activate));
            WaitForJob();

            // This proves that the values come from the stored state and not from the same
            // instance.
            Assert.NotSame(_editor, restored);
            Assert.Equal(450, restored.Preview.PixelWidth);
            Assert.Equal(300, restored.Preview.PixelHeight);
            Assert.Equal(7, restored.Brightness);
            Assert.Equal(3, restored.Contrast);
            Assert.Equal(9, restored.Noise);
            Assert.False(restored.ApplyVignette);
        }

        [Fact]
        public void BackKeyDuringSaveSavesNothing()
        {
            Open(MakeJpeg(3000, 2000));

            Messenger.Default.Send("save_button_click");
            _editor.BackKeyPressCommand.Execute(null);
            WaitForJob();

            // Passes whether or not the folder was created, as long as it holds no file.
            Assert.False(Directory.Exists(_library) && Directory.EnumerateFiles(_library).Any());
            Assert.Null(_editor.Preview);
        }

        [Fact]
        public void OpeningAPhotoBeforeACancelledJobEndsShowsTheNewPhoto()
        {
            Open(MakeJpeg(600, 400));
            var previous = SynchronizationContext.Current;
            var uiThread = new UiThread();
            // From here on, whatever the worker posts back waits in the queue, so the cancelled
            // apply job cannot finish before the new photo message is sent.
            SynchronizationContext.SetSynchronizationContext(uiThread);
            try
            {
                Messenger.Default.Send("apply_button_click");
                _editor.BackKeyPressCommand.Execute(null);
                var message = new InitializePhotoMessage();
                message.PhotoStream = MakeJpeg(300, 600);
                message.OriginalFileName = "other.jpg";
                Messenger.Default.Send(message);
                // Runs the queued posts on the test thread until a true "can_adjust" releases the
                // semaphore.
                uiThread.RunUntil(_ready);
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later tests on the
                // queueing context.
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // 300x600 gives 225x450, while the earlier 600x400 photo would give 450x300.
            Assert.Equal(225, _editor.Preview.PixelWidth);
            Assert.Equal(450, _editor.Preview.PixelHeight);
        }

        [Fact]
        public void ActivateWithNothingSavedLeavesTheEditorAsItIs()
        {
            // No Deactivate came before, so the state cleared in the constructor holds nothing to
            // restore.
            Messenger.Default.Send(new NavigationMessage(NavigationMessage.NavigationType.Activate));

            Assert.Null(_editor.Preview);
            Assert.True(_editor.CanAdjust);
        }

        private void OnCanAdjust(bool canAdjust)
        {
            if (canAdjust)
                _ready.Release();
        }

        private void WaitForJob()
        {
            // The timeout turns a job that never reports back into a failed test instead of a
            // hang.
            Assert.True(_ready.Wait(TimeSpan.FromSeconds(60)), "the editor's job did not end");
        }

        private void Open(Stream photo)
        {
            // Disposing through using closes the stream even when WaitForJob fails.
            using (photo)
            {
                var message = new InitializePhotoMessage();
                message.PhotoStream = photo;
                message.OriginalFileName = "photo.jpg";
                Messenger.Default.Send(message);
                WaitForJob();
            }
        }

        /// <summary>
        /// Holds what the worker posts back until the test runs it, as the phone's busy UI thread
        /// does.
        /// </summary>
        private class UiThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _posts = new BlockingCollection<Action>();

            /// <summary>
            /// Only queues the callback; Send is not overridden, so the base class still runs it at
            /// once.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                _posts.Add(() => callback(state));
            }

            public void RunUntil(SemaphoreSlim ready)
            {
                // Wait(0) polls without blocking and is checked before each post, so the loop
                // stops right after the post that released the semaphore.
                while (!ready.Wait(0))
                {
                    Action post;
                    Assert.True(_posts.TryTake(out post, TimeSpan.FromSeconds(60)), "the editor's job did not end");
                    post();
                }
            }
        }

        /// <summary>
        /// A JPEG with red rising left to right and green top to bottom.
        /// </summary>
        private static Stream MakeJpeg(int width, int height)
        {
            var bitmap = new WriteableBitmap(width, height);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                // Blue is fixed at 0x80, red is column*255/width and green is row*255/height; for
                // example, column 599 of 600 gives red 254.
                bitmap.Pixels[i] = unchecked((int)0xFF000080) | (i % width * 255 / width) << 16 | (i / width * 255 / height) << 8;
            }

            var stream = new MemoryStream();
            bitmap.SaveJpeg(stream, width, height, 0, 90);
            // Rewound so the reader starts at the first byte.
            stream.Position = 0;
            return stream;
        }

        private static double Mean(WriteableBitmap bitmap)
        {
            // Alpha is left out; each pixel counts as the mean of its three colour bytes.
            return bitmap.Pixels.Average(pixel => ((pixel >> 16) & 0xff) + ((pixel >> 8) & 0xff) + (pixel & 0xff)) / 3.0;
        }
    }
}
