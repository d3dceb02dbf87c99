/*
 * Window code-behind whose constructor initializes its components once for each instance.
 */
using Avalonia.Controls;

namespace CFS_MVVM.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
