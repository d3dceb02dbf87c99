/*
 * Shared base giving every view model ReactiveUI change notification through ReactiveObject.
 */
using ReactiveUI;

namespace CFS_MVVM.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
        public ViewModelBase() { }
    }
}
