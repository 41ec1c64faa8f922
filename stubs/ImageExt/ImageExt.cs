// 替身: 图像扩展库 ViscomsoftImageExt 的替身, 按 MainPage 的调用写成, JPEG 编码交给 SkiaSharp
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SkiaSharp;
using ViscomsoftImageExt.Utils;

namespace ViscomsoftImageExt
{
    public class ExtendedImage
    {
        internal WriteableBitmap Bitmap;
    }
}

namespace ViscomsoftImageExt.Utils
{
    public static class ImageExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap) => new ExtendedImage { Bitmap = bitmap };
    }
}

namespace ViscomsoftImageExt.IO.Jpeg
{
    public class JpegEncoder
    {
        // JPEG 质量 1-100
        public int Quality { get; set; } = 100;

        public void Encode(ExtendedImage image, Stream stream)
        {
            using SKBitmap bitmap = new SKBitmap(image.Bitmap.PixelWidth, image.Bitmap.PixelHeight);
            bitmap.Pixels = image.Bitmap.Pixels.Select(argb => (SKColor)(uint)argb).ToArray();
            bitmap.Encode(stream, SKEncodedImageFormat.Jpeg, Quality);
        }

        // JPEG 的 base64 文本
        public string EncodeToString(WriteableBitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            Encode(bitmap.ToImage(), stream);
            return Convert.ToBase64String(stream.ToArray());
        }
    }
}
