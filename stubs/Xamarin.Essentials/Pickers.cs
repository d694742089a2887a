// Device build of Xamarin.Essentials for the stand-in Android phone: the file and media pickers.
// Each asks the user for a file path (an empty answer cancels, as backing out of the picker does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Instead of showing the system picker, each pick prints a question and takes a typed path,
    /// which may name any file on this machine, and a blank answer cancels. ContentType comes from
    /// a fixed table of seven extensions, with application/octet-stream for any other, where
    /// Xamarin.Essentials asks the platform. Multiple paths are separated by semicolons, and no
    /// picker checks the answer against the requested file types.
    /// </summary>
    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = ContentTypeOf(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }

        private static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".pdf": return "application/pdf";
                case ".mp4": return "video/mp4";
                case ".txt": return "text/plain";
                case ".csv": return "text/csv";
                default: return "application/octet-stream";
            }
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class FilePickerFileType
    {
        public static readonly FilePickerFileType Images = new FilePickerFileType("image/png", "image/jpeg");
        public static readonly FilePickerFileType Png = new FilePickerFileType("image/png");
        public static readonly FilePickerFileType Jpeg = new FilePickerFileType("image/jpeg");
        public static readonly FilePickerFileType Videos = new FilePickerFileType("video/*");
        public static readonly FilePickerFileType Pdf = new FilePickerFileType("application/pdf");

        private FilePickerFileType(params string[] mimeTypes)
        {
            Value = mimeTypes;
        }

        public IEnumerable<string> Value { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class FilePicker
    {
        public static async Task<FileResult> PickAsync(PickOptions options)
        {
            return (await Pick(options, "")).FirstOrDefault();
        }

        public static async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options)
        {
            var files = await Pick(options, ", paths separated by ;");
            return files.Length == 0 ? null : files;
        }

        private static async Task<FileResult[]> Pick(PickOptions options, string how)
        {
            string types = options?.FileTypes == null ? "*" : string.Join(",", options.FileTypes.Value);
            string answer = await Platform.AskAsync("file picker '" + options?.PickerTitle + "' (" + types + "): file path" + how + ", empty to cancel");
            return (answer ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => new FileResult(Path.GetFullPath(p.Trim()))).ToArray();
        }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options) => Pick(options, "photo from the gallery");

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options) => Pick(options, "photo taken with the camera");

        public static Task<FileResult> PickVideoAsync(MediaPickerOptions options) => Pick(options, "video from the gallery");

        public static Task<FileResult> CaptureVideoAsync(MediaPickerOptions options) => Pick(options, "video recorded with the camera");

        private static async Task<FileResult> Pick(MediaPickerOptions options, string what)
        {
            string answer = await Platform.AskAsync("media picker '" + options?.Title + "': path of the " + what + ", empty to cancel");
            return string.IsNullOrWhiteSpace(answer) ? null : new FileResult(Path.GetFullPath(answer.Trim()));
        }
    }
}
