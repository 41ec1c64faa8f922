// 替身: Silverlight 运行时 System.Windows.Media / Imaging / Shapes / Input / Threading 的简单替身 (只有程序调用的成员)
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
    public static class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }
    public class Brush { }
    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush(Color color) { Color = color; }
    }
    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }
    public class ImageSource { }
    public class Transform { }
    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
    public enum Stretch { None, Fill, Uniform, UniformToFill }
}

namespace System.Windows.Media.Imaging
{
    // 像素为 ARGB 整数
    public class BitmapSource : ImageSource
    {
        internal int[] _pixels = new int[0];
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    // JPEG 与 PNG 的解码交给 SkiaSharp
    public class BitmapImage : BitmapSource
    {
        public void SetSource(Stream streamSource)
        {
            using SKBitmap bitmap = SKBitmap.Decode(streamSource);
            PixelWidth = bitmap.Width;
            PixelHeight = bitmap.Height;
            _pixels = bitmap.Pixels.Select(color => (int)(uint)color).ToArray();
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public int[] Pixels => _pixels;

        public WriteableBitmap(int iPixelWidth, int iPixelHeight)
        {
            PixelWidth = iPixelWidth;
            PixelHeight = iPixelHeight;
            _pixels = new int[iPixelWidth * iPixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            source._pixels.CopyTo(_pixels, 0);
        }

        /// <summary>
        /// Silverlight renders the element's whole visual tree at its layout size. This stub takes
        /// the size from Width and Height, or else from the element's own bitmap, and draws only
        /// that one element.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform) : this((int)SizeOf(element).Width, (int)SizeOf(element).Height)
        {
            Render(element, transform);
        }

        /// <summary>
        /// This does nothing here, whereas Silverlight's Invalidate requests a redraw of the
        /// bitmap.
        /// </summary>
        public void Invalidate() { }

        // 元素画出的位图: Image 的 Source, 或 Shape 的 ImageBrush
        private static BitmapSource SourceOf(UIElement element) =>
            (element as Image)?.Source as BitmapSource ?? ((element as Shape)?.Fill as ImageBrush)?.ImageSource as BitmapSource;

        // 元素的 Width × Height, 未设置时取其位图的像素大小
        private static Size SizeOf(UIElement element)
        {
            FrameworkElement fe = (FrameworkElement)element;
            BitmapSource source = SourceOf(element);
            return new Size { Width = double.IsNaN(fe.Width) ? source.PixelWidth : fe.Width, Height = double.IsNaN(fe.Height) ? source.PixelHeight : fe.Height };
        }

        // 在变换的位移处画出元素 (最近邻采样): Image 的 Stretch.Uniform 居中保持比例, 其余填满
        public void Render(UIElement element, Transform transform)
        {
            // Unlike Silverlight, strokes and child elements are not drawn. A Shape whose fill is
            // neither a SolidColorBrush nor an ImageBrush paints transparent black, the default
            // Color.
            BitmapSource source = SourceOf(element);
            Size size = SizeOf(element);
            double dLeft = (transform as TranslateTransform)?.X ?? 0, dTop = (transform as TranslateTransform)?.Y ?? 0;
            if (element is Image image && image.Stretch == Stretch.Uniform && source != null)
            {
                double dScale = Math.Min(size.Width / source.PixelWidth, size.Height / source.PixelHeight);
                dLeft += (size.Width - source.PixelWidth * dScale) / 2.0;
                dTop += (size.Height - source.PixelHeight * dScale) / 2.0;
                size = new Size { Width = source.PixelWidth * dScale, Height = source.PixelHeight * dScale };
            }
            Color color = ((element as Shape)?.Fill as SolidColorBrush)?.Color ?? default;
            for (int y = Math.Max(0, (int)Math.Round(dTop)); y < Math.Min(PixelHeight, (int)Math.Round(dTop + size.Height)); y++)
            {
                for (int x = Math.Max(0, (int)Math.Round(dLeft)); x < Math.Min(PixelWidth, (int)Math.Round(dLeft + size.Width)); x++)
                {
                    _pixels[y * PixelWidth + x] = source == null ? color.A << 24 | color.R << 16 | color.G << 8 | color.B
                        : source._pixels[Math.Min(source.PixelHeight - 1, (int)((y - dTop) * source.PixelHeight / size.Height)) * source.PixelWidth
                            + Math.Min(source.PixelWidth - 1, (int)((x - dLeft) * source.PixelWidth / size.Width))];
                }
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }
    public class Rectangle : Shape { }
    public class Ellipse : Shape { }
}

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    // 没有布局: 位置就是宿主给出的点
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;
        /// <summary>
        /// relativeTo is ignored and every element gets the host's point, whereas Silverlight
        /// returns coordinates relative to the given element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => Position;
    }
    public class MouseButtonEventArgs : MouseEventArgs { }
    public class Cursor { }
    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor();
        public static Cursor Hand { get; } = new Cursor();
    }
}

namespace System.Windows.Threading
{
    // 启动后每个 Interval 在 UI 线程上触发一次 Tick
    public class DispatcherTimer
    {
        private Timer _timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer timer = null;
            timer = _timer = new Timer(_ => Host.Post(() => { if (_timer == timer) Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}
