using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace CFS_MVVM.ViewModels
{
    public class FileItem
    {
        public string Name { get; set; }

        // Command that triggers file download
        public System.Windows.Input.ICommand DownloadCommand { get; }

        public FileItem(MainViewModel parentViewModel, string fileName)
        {
            Name = fileName;

            // Command with the file name bound when the button is pressed
            DownloadCommand = ReactiveUI.ReactiveCommand.Create<FileItem>(file =>
            {
                // We can call the parent's download logic or do file-specific logic
                parentViewModel.DownloadFile(file);
            });
        }
    }

    public class MainViewModel : ViewModelBase
    {
        // Observable collection for the "File Explorer"
        public ObservableCollection<FileItem> Files { get; set; }
        private async void loadFiles() {
            string[] files = await API.ApiInstance.Instance.GetCwd(API.ApiInstance.Instance.user_id);
            // populate
            Console.WriteLine($"[*] files count: {files.Length}, files={files}");
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] == null) continue;
                Files.Add(new FileItem(this, files[i]));
            }
        }

        public MainViewModel()
        {
            Files = new();
            // Load the user's files from the service into the file list
           Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(loadFiles);
        }

        // Currently selected file in the list
        public FileItem SelectedFile { get; set; }

        // Generic upload command (no file name parameter)
        public System.Windows.Input.ICommand UploadCommand => ReactiveUI.ReactiveCommand.Create(UploadFile);

        // Generic download command that takes the file as its parameter
        public System.Windows.Input.ICommand DownloadCommand => ReactiveUI.ReactiveCommand.Create<FileItem>(DownloadFile);

        private async void UploadFile()
        {
            var openDialog = new OpenFileDialog { AllowMultiple = false };

            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var result = await openDialog.ShowAsync(desktop.MainWindow);
                // result is string[] with chosen file path(s)
                if (result is { Length: > 0 })
                {
                    string filePath = result[0];
                    // The contents go to the service under the file's name, then the name joins our FileItem collection
                    await API.ApiInstance.Instance.UploadFile(Path.GetFileName(filePath), await File.ReadAllBytesAsync(filePath));
                    Files.Add(new FileItem(this, Path.GetFileName(filePath)));
                }
            }
        }

        // Downloads a specific file
        // The Command above passes in the FileItem
        public async void DownloadFile(FileItem file)
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var saveDialog = new SaveFileDialog
                {
                    InitialFileName = file.Name
                };

                string result = await saveDialog.ShowAsync(desktop.MainWindow);

                // If user picks a path, fetch the file from the service and write it there
                if (!string.IsNullOrWhiteSpace(result))
                {
                    byte[] fileContents = await API.ApiInstance.Instance.DownloadFile(file.Name, API.ApiInstance.Instance.user_id);
                    await File.WriteAllBytesAsync(result, fileContents);
                }
            }
        }
    }

}
