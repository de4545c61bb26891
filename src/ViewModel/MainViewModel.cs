/*
 * An empty view model exposed as Main by ViewModelLocator.
 */
using Lomolizer2.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Lomolizer2.ViewModel
{
    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
    }
}
