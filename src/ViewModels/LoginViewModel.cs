/*
 * Binds the entered username and password to two commands that share one routine, which calls
 * either Login or SignUp on the shared ApiInstance. The routine stops on -2 (service error) or -1
 * (wrong credentials). Otherwise it opens an 800x600 window showing MainView and makes it the
 * desktop main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CFS_MVVM.ViewModels;
using CFS_MVVM.Views;
using System;

namespace CFS_MVVM.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        public string Username { get; set; }
        public string Password { get; set; }


        /// <summary>
        /// each read of the property builds a new command object.
        /// </summary>
        public System.Windows.Input.ICommand LoginCommand => ReactiveUI.ReactiveCommand.Create(() => Login(CFS_MVVM.API.ApiInstance.Instance.Login));
        public System.Windows.Input.ICommand SignUpCommand => ReactiveUI.ReactiveCommand.Create(() => Login(CFS_MVVM.API.ApiInstance.Instance.SignUp));
        // Logs in, or signs up, through the given service call, then opens the file view
        private void Login(Func<string, string, System.Threading.Tasks.Task<long>> call) {
            System.Console.WriteLine($"[*] Logging in with Username=\"{Username}\"");
            // runs on the UI thread because it creates windows; the task isn't awaited, so Login
            // returns before the service replies.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () => {
                long ret = await call(Username, Password);
                if (ret == -2) {
                    System.Console.WriteLine($"[*] Service error");
                    return;
                }
                System.Console.WriteLine($"[*] Got user id={ret}");
                if (ret == -1) {
                    System.Console.WriteLine($"[*] incorrect username/password");
                    return;
                }
                Window windowToSpawn = new Window
                {
                    Content = new MainView(),
                    Width = 800,
                    Height = 600,
                    Title = $"Welcome, {Username}"
                };

                // only a classic desktop lifetime gets the new window; under any other lifetime a
                // successful login opens nothing.
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    windowToSpawn.Show();
                    desktop.MainWindow?.Close();
                    desktop.MainWindow = windowToSpawn;
                }
            });
        }
        public LoginViewModel() { }
    }
}
