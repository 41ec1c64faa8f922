// 启动程序: 像浏览器插件一样启动 App, 打印页面显示的内容, 把 image1 的画面写入 PNG 文件
// 用法: example <输出.png> [要编码的文本]
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using QRWriterMaker;
using SkiaSharp;

App app = new App();
// Start raises Startup, which is where App sets RootVisual to a new MainPage, so the cast on the
// next line depends on this call coming first; the 900 by 600 size goes to every element's
// SizeChanged.
Host.Start(app, 900, 600);
MainPage page = (MainPage)app.RootVisual;
// Setting the text inside Host.Do means whatever the TextChanged event starts, including queued
// callbacks and network replies, has finished before the page is read below.
if (args.Length > 1)
    Host.Do(() => ((TextBox)page.FindName("txtData")).Text = args[1]);

Console.WriteLine("Version: " + ((ComboBox)page.FindName("cboVersion")).SelectedItem);
Console.WriteLine("Text: " + ((TextBox)page.FindName("txtData")).Text);
Console.WriteLine("Scale: " + ((TextBox)page.FindName("txtScale")).Text);
foreach (string strName in new[] { "webBrowser1", "webBrowser2" })
{
    WebBrowser browser = (WebBrowser)page.FindName(strName);
    Console.WriteLine(strName + ": " + browser.Source + " (" + browser.Visibility + ")");
}
foreach (ChildWindow window in Host.Windows)
    Console.WriteLine("Window: " + window.GetType().Name);

WriteableBitmap preview = new WriteableBitmap((BitmapSource)((Image)page.FindName("image1")).Source);
using SKBitmap bitmap = new SKBitmap(preview.PixelWidth, preview.PixelHeight);
// The int to uint cast keeps the bits, so each ARGB int becomes the same ARGB SKColor, e.g.
// -16777216 becomes 0xFF000000, opaque black.
bitmap.Pixels = preview.Pixels.Select(argb => (SKColor)(uint)argb).ToArray();
using FileStream file = File.Create(args[0]);
bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
Console.WriteLine("Preview: " + args[0]);
