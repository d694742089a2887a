/*
 * Test input files, written once into a fresh temporary folder when the class is first used; each
 * field holds the full path that tests type as a picker or scanner answer. Static initializers run
 * in the order written, so folder is set first and SmallPng exists before Card names it as both
 * photos.
 */
using System;
using System.IO;
using System.Text.Json;
using SkiaSharp;

namespace lanmenia.Tests
{
    /// <summary>
    /// Files on this machine the pickers and the ID card scanner are answered with.
    /// </summary>
    public static class Files
    {
        private static readonly string folder = Directory.CreateTempSubdirectory("files").FullName;

        public static readonly string Note = Write("note.txt", System.Text.Encoding.UTF8.GetBytes("hello 基金"));

        /// <summary>
        /// A 600x600 PNG of noise, about 1 MB: over the 700 KB the thumbnail keeps.
        /// </summary>
        public static readonly string BigPng = Write("big.png", Noise(600, 600));

        public static readonly string SmallPng = Write("small.png", Noise(10, 10));

        /// <summary>
        /// 1600 × 1024 = 1,638,400 zero bytes, over the 1.4M limit that readFileContent is expected
        /// to enforce.
        /// </summary>
        public static readonly string Huge = Write("huge.bin", new byte[1600 * 1024]);

        /// <summary>
        /// The ID card scanner's answer; its photo paths point at SmallPng, which must already be
        /// written when this line runs.
        /// </summary>
        public static readonly string Card = Write("card.json", JsonSerializer.SerializeToUtf8Bytes(new
        {
            IdCardType = 1, Name = "张三", Sex = "男", Folk = "汉", Birthday = "19900101", Address = "北京市", IdNum = "110101199001011234",
            Issue = "北京市公安局", Period = "20200101-20300101", Photo1Path = SmallPng, Photo2Path = SmallPng
        }));

        private static string Write(string name, byte[] content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        private static byte[] Noise(int width, int height)
        {
            // The fixed seed writes the same pixels on every run; random noise barely compresses,
            // so 600 × 600 × 3 colour bytes keep BigPng near 1 MB.
            var random = new Random(1);
            using (var bitmap = new SKBitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        bitmap.SetPixel(x, y, new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)));
                    }
                }
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }
    }
}
