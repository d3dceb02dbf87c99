using Avalonia.Controls;

namespace CFS_MVVM.Views;

public partial class LoginView : UserControl
{
    /// <summary>
    /// The markup sets a LoginViewModel as DataContext, the way MainView.axaml sets its own.
    /// </summary>
    public LoginView()
    {
        InitializeComponent();
    }
}
