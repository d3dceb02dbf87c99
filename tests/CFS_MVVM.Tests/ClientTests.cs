/*
 * Runs the app headlessly against the in-memory file service, which is launched as its own
 * process, and checks login, sign-up, upload and download both through the forms and through
 * ApiInstance. Start reruns the app's startup and fills the new login form, and Press and Until
 * then poll because the service answers asynchronously.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using CFS_MVVM.API;
using CFS_MVVM.ViewModels;
using CFS_MVVM.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(CFS_MVVM.Tests.ClientTests))]

namespace CFS_MVVM.Tests;

public class ClientTests
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // The assembly attribute above makes the headless xUnit runner build the app for every
        // AvaloniaFact through this method.
        var builder = AppBuilder.Configure<App>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        // Each test's App gets the desktop lifetime that StartWithClassicDesktopLifetime gives; headless setup has no setter for it.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        return builder;
    }

    /// <summary>
    /// App makes a window only under a desktop lifetime, so everything below depends on the
    /// lifetime planted in BuildAvaloniaApp.
    /// </summary>
    static IClassicDesktopStyleApplicationLifetime Desktop => (IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime;

    // The stand-in service on a free loopback port, written to remote.txt before ApiInstance reads it.
    static readonly ApiInstance Api = StartService();

    static ApiInstance StartService()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so that the
        // service can bind that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        var service = Process.Start("dotnet", $"FileService.dll {port}");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => service.Kill();
        // The loop makes up to 100 tries, 100 ms apart, about ten seconds in all, until the
        // service accepts a connection.
        for (int i = 0; i < 100; i++)
            try { new TcpClient("127.0.0.1", port).Dispose(); break; } catch (SocketException) { Thread.Sleep(100); }
        File.WriteAllText("remote.txt", $"localhost:{port}");
        return ApiInstance.Instance;
    }

    static async Task Until(Func<bool> done)
    {
        // At most 500 checks 10 ms apart, about five seconds; on timeout it returns quietly and
        // the caller's assertion reports the miss.
        for (int i = 0; i < 500 && !done(); i++) await Task.Delay(10);
    }

    // Runs the app's start and fills in the main window's login form.
    static LoginViewModel Start(string username, string password)
    {
        // Each call assigns a new MainWindow with a new view model, so the form starts empty even
        // within one test.
        Application.Current.OnFrameworkInitializationCompleted();
        Desktop.MainWindow.Show();
        // Single throws unless exactly one LoginView is shown, so the window must still be on the
        // login form.
        var login = (LoginViewModel)Desktop.MainWindow.GetVisualDescendants().OfType<LoginView>().Single().DataContext;
        login.Username = username;
        login.Password = password;
        return login;
    }

    // Presses a button of the login form and waits for the service's answer.
    static async Task<long> Press(ICommand command)
    {
        // The id is reset first so that a stale value does not end the wait; any nonzero value
        // ends it, including the -1 the tests expect for a refusal.
        Api.user_id = 0;
        command.Execute(null);
        await Until(() => Api.user_id != 0);
        return Api.user_id;
    }

    static MainViewModel Main => (MainViewModel)((MainView)Desktop.MainWindow.Content).DataContext;

    // Answers the main window's file picker with the given file, as a user's pick would; headless windows have no picker.
    class Picker : DispatchProxy
    {
        public static IStorageFile Chosen;
        /// <summary>
        /// Bool members such as CanOpen answer true; every other call gets a completed task with a
        /// one-file list, the shape OpenFilePickerAsync returns.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.ReturnType == typeof(bool) ? true : Task.FromResult<IReadOnlyList<IStorageFile>>([Chosen]);
    }

    static void Pick(string path)
    {
        Picker.Chosen = (IStorageFile)Activator.CreateInstance(typeof(IStorageFile).Assembly.GetType("Avalonia.Platform.Storage.FileIO.BclStorageFile"), new FileInfo(path));
        // This overwrites the private storage provider of the current window only, so it must run
        // after the Start whose window will do the upload.
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Desktop.MainWindow, DispatchProxy.Create<IStorageProvider, Picker>());
    }

    [AvaloniaFact]
    public void StartShowsGreetingAndLoginForm()
    {
        Start(null, null);
        Assert.Contains(Desktop.MainWindow.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Welcome to Avalonia!");
        Assert.Equal(["Login", "Sign Up"], Desktop.MainWindow.GetVisualDescendants().OfType<Button>().Select(b => b.Content));
    }

    [AvaloniaFact]
    public async Task LoginOpensWelcomeAndWrongPasswordStays()
    {
        await Api.SignUp("carol", "pw");
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        Assert.Equal(-1, await Press(Start("carol", "wrong").LoginCommand));
        Assert.IsType<MainWindow>(Desktop.MainWindow);
        long id = await Press(Start("carol", "pw").LoginCommand);
        Console.SetOut(stdout);
        Assert.Equal("Welcome, carol", Desktop.MainWindow.Title);
        Assert.Contains("[*] incorrect username/password", output.ToString());
        Assert.Contains($"[*] Got user id={id}", output.ToString());
        // Every call passes through MessageInspectionBehavior.
        Assert.Contains("[*] Request: http://tempuri.org/IUserService/Login", output.ToString());
        Assert.Contains("[*] Reply: http://tempuri.org/IUserService/LoginResponse", output.ToString());
    }

    [AvaloniaFact]
    public async Task SignUpLogsInAndRefusesTakenName()
    {
        Assert.True(await Press(Start("dave", "pw").SignUpCommand) > 0);
        Assert.Equal("Welcome, dave", Desktop.MainWindow.Title);
        Assert.Equal(-1, await Press(Start("dave", "other").SignUpCommand));
        Assert.IsType<MainWindow>(Desktop.MainWindow);
    }

    [AvaloniaFact]
    public async Task UploadedFileIsListedAtNextLogin()
    {
        await Api.SignUp("erin", "pw");
        File.WriteAllBytes("notes.txt", [1, 2, 3]);
        await Press(Start("erin", "pw").LoginCommand);
        Pick("notes.txt");
        // Each login builds a new MainView, so Files is held in a local before the upload and
        // before waiting on it.
        var uploaded = Main.Files;
        Main.UploadCommand.Execute(null);
        await Until(() => uploaded.Count > 0);
        await Press(Start("erin", "pw").LoginCommand);
        var files = Main.Files;
        await Until(() => files.Count > 0);
        Assert.Equal(["notes.txt"], files.Select(f => f.Name));
    }

    [AvaloniaFact]
    public async Task DownloadGivesUploadedBytesToTheirOwnerOnly()
    {
        long owner = await Api.SignUp("frank", "pw");
        // UploadFile takes no user id, and the download below expects the bytes under frank, the
        // account just signed up through Api.
        await Api.UploadFile("data.bin", [0, 255, 7]);
        Assert.Equal([0, 255, 7], await Api.DownloadFile("data.bin", owner));
        Assert.Null(await Api.DownloadFile("missing.bin", owner));
        long other = await Api.SignUp("grace", "pw");
        Assert.Null(await Api.DownloadFile("data.bin", other));
    }
}
