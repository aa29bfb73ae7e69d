// Stand-in for the Plugin.Media package (Xam.Plugin.Media): the phone's camera and gallery. Both hand
// back the photo file named by the IXVOZA_FOTO setting, or null (a cancelled shot) when it is unset
// or the file is missing.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Midia();
    }

    class Midia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => Foto();

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Foto();

        static Task<MediaFile> Foto()
        {
            var caminho = Environment.GetEnvironmentVariable("IXVOZA_FOTO");
            return Task.FromResult(!string.IsNullOrEmpty(caminho) && File.Exists(caminho) ? new MediaFile(caminho) : null);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }

    public enum PhotoSize { Small, Medium, Full }

    public class StoreCameraMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
        // The stand-in's photo is already upright, so the rotated copy is the file itself.
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
    }
}
