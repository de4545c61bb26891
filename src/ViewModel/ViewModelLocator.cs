/*
 * Holds one static instance each of MainViewModel and PhotoEditorViewModel, created in the
 * constructor or lazily by the static getters. The instance properties forward to the static ones,
 * so every locator shares the same view models. Cleanup runs when the app closes: it calls each
 * view model's Cleanup and clears the field, and the Clear methods expect the field to be set.
 */
using GalaSoft.MvvmLight.Threading;

namespace Lomolizer2.ViewModel
{
    public class ViewModelLocator
    {
        private static MainViewModel _main;
        private static PhotoEditorViewModel _photoEditor;

        /// <summary>
        /// PhotoEditorViewModel registers for its messages in its constructor, so it is created
        /// here rather than on first binding.
        /// </summary>
        public ViewModelLocator()
        {
            CreateMain();
            CreatePhotoEditor();
        }

        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                {
                    CreateMain();
                }

                return _main;
            }
        }

        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }

        /// <summary>
        /// Dereferences _main, so it must have been created first; the next MainStatic read creates
        /// a new instance.
        /// </summary>
        public static void ClearMain()
        {
            _main.Cleanup();
            _main = null;
        }

        /// <summary>
        /// Does nothing if an instance already exists, so repeated calls keep the same view model.
        /// </summary>
        public static void CreateMain()
        {
            if (_main == null)
            {
                _main = new MainViewModel();
            }
        }

        public static PhotoEditorViewModel PhotoEditorStatic
        {
            get
            {
                if (_photoEditor == null)
                {
                    CreatePhotoEditor();
                }

                return _photoEditor;
            }
        }

        public PhotoEditorViewModel PhotoEditor 
        { 
            get 
            {
                return PhotoEditorStatic;
            }
        }

        /// <summary>
        /// Cleanup on the view model unregisters it from the messenger, as ViewModelBase does; then
        /// a later PhotoEditorStatic read creates a new one.
        /// </summary>
        public static void ClearPhotoEditor()
        {
            _photoEditor.Cleanup();
            _photoEditor = null;
        }

        public static void CreatePhotoEditor()
        {
            if (_photoEditor == null)
            {
                _photoEditor = new PhotoEditorViewModel();
            }
        }

        public static void Cleanup()
        {
            ClearMain();
            ClearPhotoEditor();
        }
    }
}
