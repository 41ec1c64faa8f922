// 测试用: 启动门户替身 (经 http_proxy 到达), 像宿主一样启动 App, 解码 QR 条码
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRWriterMaker;
using SkiaSharp;
using Xunit;
using ZXing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestHost
{
    // 门户替身的设置目录 (control.txt, accounts.txt, uploads/), 也放测试的图片与输出
    public static readonly string strDir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Opaque black as a signed ARGB int, the same packing as WriteableBitmap.Pixels and ReadJpeg.
    /// </summary>
    public const int Black = unchecked((int)0xFF000000);

    static TestHost()
    {
        // Binding to port 0 lets the system choose a free port, and stopping the listener releases
        // it so the portal can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The portal's path mirrors the test output folder, with tests/bin replaced by
        // stubs/Portal/bin.
        string strPortal = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "Portal", "bin")), "Portal.dll");
        Process portal = Process.Start(new ProcessStartInfo("dotnet", $"\"{strPortal}\" --urls http://127.0.0.1:{iPort} --data \"{strDir}\"") { RedirectStandardOutput = true });
        ManualResetEventSlim listening = new ManualResetEventSlim();
        // The wait ends as soon as any output line contains "Now listening".
        portal.OutputDataReceived += (sender, e) => { if (e.Data?.Contains("Now listening") == true) listening.Set(); };
        portal.BeginOutputReadLine();
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => portal.Kill();
        // Without the portal every later test would fail, so startup waits at most 60 seconds and
        // then fails loudly.
        Assert.True(listening.Wait(60000), "the portal stand-in did not start");
        Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{iPort}");
        // Captured after http_proxy is set, so tests that swap the default proxy can put this one
        // back.
        PortalProxy = WebRequest.DefaultWebProxy;
    }

    // 经 http_proxy 到达门户替身的代理
    public static readonly IWebProxy PortalProxy;

    // 控制页的内容与门户接受的账号; Data.txt 与上传目录先清空
    public static MainPage Start(string strControl = "VISCOM VISCOM1", string strAccounts = "")
    {
        // Each start rewrites the portal's settings and deletes uploads and Data.txt, so no test
        // sees state left by an earlier one.
        File.WriteAllText(Path.Combine(strDir, "control.txt"), strControl);
        File.WriteAllText(Path.Combine(strDir, "accounts.txt"), strAccounts);
        if (Directory.Exists(Path.Combine(strDir, "uploads")))
            Directory.Delete(Path.Combine(strDir, "uploads"), true);
        using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            isoFile.DeleteFile("Data.txt");

        App app = new App();
        Host.Start(app, 800, 600);
        // The host starts the app at 800 × 600, and the app's root visual is the main page.
        return (MainPage)app.RootVisual;
    }

    // 已登录: 门户接受 user/pass, Data.txt 里存着它
    public static MainPage StartSignedIn(string strControl = "VISCOM VISCOM1")
    {
        MainPage page = Start(strControl, "user pass\n");
        // Data.txt is written after the app has started, in the same format the sign-in test reads
        // back.
        using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamWriter writer = new StreamWriter(isoFile.CreateFile("Data.txt")))
            writer.Write("UserName=user;Password=pass;");
        return page;
    }

    /// <summary>
    /// A name that isn't found gives null, while an element of another type throws
    /// InvalidCastException.
    /// </summary>
    public static T Find<T>(this FrameworkElement element, string strName) => (T)element.FindName(strName);

    public static void Click(FrameworkElement root, string strName) => Host.Click(root.Find<ButtonBase>(strName));

    // 选一张 1600x1200 的图片: 在 800x600 的画面上显示为一半大小
    public static void AddPicture(MainPage page)
    {
        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Click(page, "btnAddImage");
    }

    // 按住小圆球移动 (100, 50) 后放开
    public static void Drag(MainPage page)
    {
        Ellipse ellipse = page.Find<Ellipse>("ellipse");
        // Down at (40, 40) and up at (140, 90) give a mouse offset of (100, 50).
        Host.Mouse(ellipse, "Down", 40, 40);
        Host.Mouse(ellipse, "Move", 140, 90);
        Host.Mouse(ellipse, "Up", 140, 90);
    }

    // Save 打开出图设置窗体; 保存对话框回答 strFileName (null 为取消); 默认单击 OK
    public static string SaveAs(MainPage page, string strFileName, Action<FunctionSetWindow> setting = null)
    {
        Click(page, "btnSave");
        FunctionSetWindow functionDialog = Assert.IsType<FunctionSetWindow>(Assert.Single(Host.Windows));
        string strPath = strFileName == null ? null : Path.Combine(strDir, strFileName);
        // The path is queued before the settings action runs, so the save dialog opened after OK
        // takes it; a null answer cancels that dialog.
        Host.FileAnswers.Enqueue(strPath);
        (setting ?? (window => Click(window, "OKButton")))(functionDialog);
        return strPath;
    }

    /// <summary>
    /// Copies the shown image into a WriteableBitmap so its ARGB pixels can be read.
    /// </summary>
    public static WriteableBitmap Preview(MainPage page) => new WriteableBitmap((BitmapSource)page.Find<System.Windows.Controls.Image>("image1").Source);

    public static string MakePicture(int iWidth, int iHeight)
    {
        // Every call overwrites the same picture.png with one flat grey colour.
        string strPath = Path.Combine(strDir, "picture.png");
        using SKBitmap bitmap = new SKBitmap(iWidth, iHeight);
        bitmap.Erase(new SKColor(220, 220, 220));
        using FileStream file = File.Create(strPath);
        bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return strPath;
    }

    public static (int Width, int Height, int[] Pixels) ReadJpeg(string strPath)
    {
        using SKBitmap bitmap = SKBitmap.Decode(strPath);
        // Each SKColor is a packed ARGB uint, cast to int to match Black and WriteableBitmap
        // pixels.
        return (bitmap.Width, bitmap.Height, bitmap.Pixels.Select(color => (int)(uint)color).ToArray());
    }

    // ARGB 像素中的 QR 条码 (透明处当作白色)
    public static Result Decode(int iWidth, int iHeight, int[] pixels) =>
        new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(MemoryMarshal.AsBytes(pixels.AsSpan()).ToArray(), iWidth, iHeight, RGBLuminanceSource.BitmapFormat.BGRA32));

    public static Result Decode(WriteableBitmap bitmap) => Decode(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Pixels);

    // 黑色条码的模块像素大小与模块数 (不含空白区): 第一行黑色从左上定位图案开始, 它宽 7 个模块
    public static (int ModuleSize, int Modules) Measure(WriteableBitmap bitmap)
    {
        int[] pixels = bitmap.Pixels;
        // The first black pixel is the top-left corner of the top-left finder pattern; its black
        // run is 7 modules long, so a run of 35 pixels gives a module size of 5.
        int iFirst = Array.IndexOf(pixels, Black);
        int iModule = (Array.FindIndex(pixels, iFirst, p => p != Black) - iFirst) / 7;
        // iRowEnd is the last index of the row that holds the first black pixel.
        int iRowEnd = (iFirst / bitmap.PixelWidth + 1) * bitmap.PixelWidth - 1;
        // The backward search covers only that row from its end to iFirst and finds the right edge
        // of the top-right finder pattern; a span of 105 pixels divided by 5 gives 21 modules.
        int iLast = Array.FindLastIndex(pixels, iRowEnd, iRowEnd - iFirst + 1, p => p == Black);
        return (iModule, (iLast - iFirst + 1) / iModule);
    }
}
