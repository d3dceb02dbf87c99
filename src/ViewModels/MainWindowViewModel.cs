/*
 * Supplies a fixed greeting string for a view to bind to.
 */
namespace CFS_MVVM.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        public string Greeting { get; } = "Welcome to Avalonia!";
    }
}
