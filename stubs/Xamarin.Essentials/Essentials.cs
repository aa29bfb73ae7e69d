// Stand-in for the Xamarin.Essentials package: the phone's services the app calls. Preferences are
// kept in a JSON file (folder named by IXVOZA_PREFERENCIAS, default ~/.ixvoza) so they outlive the
// process; MainThread runs on Xamarin.Forms' Device; the device is an Android phone; Browser and
// Launcher print what they were asked to open; FilePicker hands back the file named by IXVOZA_ARQUIVO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object trava = new object();

        static string Arquivo
        {
            get
            {
                var pasta = Environment.GetEnvironmentVariable("IXVOZA_PREFERENCIAS");
                if (string.IsNullOrEmpty(pasta))
                    pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ixvoza");
                return Path.Combine(pasta, "preferencias.json");
            }
        }

        static Dictionary<string, string> Ler(string arquivo) =>
            (File.Exists(arquivo) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(arquivo)) : null)
            ?? new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (trava)
                return Ler(Arquivo).TryGetValue(key, out var valor) ? valor : defaultValue;
        }

        // As on the phone, a null value removes the key.
        public static void Set(string key, string value)
        {
            lock (trava)
            {
                var arquivo = Arquivo;
                var valores = Ler(arquivo);
                if (value == null) valores.Remove(key); else valores[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(valores, Formatting.Indented));
            }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action(); else Device.BeginInvokeOnMainThread(action);
        }
    }

    public enum DevicePlatform { Android, iOS }
    public enum DeviceIdiom { Phone, Tablet }

    public static class DeviceInfo
    {
        /// <summary>
        /// This value is fixed here, whereas Xamarin.Essentials reports the platform the app
        /// actually runs on, and there DevicePlatform is a struct with more values than these two.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[Browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("[Launcher] " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public class FilePickerFileType
    {
        /// <summary>
        /// This stub's Pdf carries no file types, whereas in Xamarin.Essentials it lists the PDF
        /// type of each platform for the picker to filter by.
        /// </summary>
        public static FilePickerFileType Pdf { get; } = new FilePickerFileType();
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        // Unset or missing file = the user cancelled the pick.
        public static Task<FileResult> PickAsync(PickOptions options)
        {
            // Options are ignored here, so no title is shown and no filter applies, whereas
            // Xamarin.Essentials shows PickerTitle and limits the choice to FileTypes.
            var caminho = Environment.GetEnvironmentVariable("IXVOZA_ARQUIVO");
            return Task.FromResult(!string.IsNullOrEmpty(caminho) && File.Exists(caminho) ? new FileResult(caminho) : null);
        }
    }
}
