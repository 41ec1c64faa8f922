// 每个工作 (../shared/JOBS.md 的 J1-J8) 经由宿主替身, 像用户一样操作 App
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using QRWriterMaker;
using Xunit;
using static TestHost;

public class StartTests
{
    [Fact]
    public void Start_ShowsDefaultsAndPreviewOfDefaultText()
    {
        MainPage page = Start();

        ComboBox cboVersion = page.Find<ComboBox>("cboVersion");
        Assert.Equal(Enumerable.Range(1, 20).Select(i => "Version " + i), cboVersion.Items);
        Assert.Equal(0, cboVersion.SelectedIndex);
        Assert.Equal("http://www.sample-vendor.example", page.Find<TextBox>("txtData").Text);
        Assert.Equal("0.5", page.Find<TextBox>("txtScale").Text);
        Assert.Equal(Colors.White, ((SolidColorBrush)page.Find<Rectangle>("BackgroundColorShow").Fill).Color);
        Assert.Equal(Colors.Black, ((SolidColorBrush)page.Find<Rectangle>("ForegroundColorShow").Fill).Color);
        Assert.Equal("http://portal.sample-vendor.example/myoindex.php?pcode=qrwritermaker", page.Find<WebBrowser>("webBrowser1").Source.ToString());
        Assert.Equal("http://portal.sample-vendor.example/myoindex2.php?pcode=qrwritermaker", page.Find<WebBrowser>("webBrowser2").Source.ToString());
        Assert.Equal("http://www.sample-vendor.example", Decode(Preview(page)).Text);
    }
}

public class PreviewTests
{
    [Fact]
    public void TextAndVersion_GiveCodeOfAtLeastThatVersion()
    {
        MainPage page = Start();
        Host.Do(() => page.Find<TextBox>("txtData").Text = "Hello QR");
        Assert.Equal("Hello QR", Decode(Preview(page)).Text);
        Assert.Equal((5, 21), Measure(Preview(page)));

        Host.Do(() => page.Find<ComboBox>("cboVersion").SelectedIndex = 4);
        Assert.Equal((5, 37), Measure(Preview(page)));
        Assert.Equal("Hello QR", Decode(Preview(page)).Text);

        // 文本超出版本 5 的容量时取更大的版本
        string strLong = new string('x', 200);
        Host.Do(() => page.Find<TextBox>("txtData").Text = strLong);
        Assert.True(Measure(Preview(page)).Modules > 37);
        Assert.Equal(strLong, Decode(Preview(page)).Text);
    }

    [Fact]
    public void PlusMinus_ChangeModuleSizeWithinBounds()
    {
        MainPage page = Start();
        HyperlinkButton plus = page.Find<HyperlinkButton>("plus"), minus = page.Find<HyperlinkButton>("minus");

        Host.Click(minus);
        Assert.Equal("0.5", page.Find<TextBox>("txtScale").Text);
        Host.Click(plus);
        Assert.Equal("1", page.Find<TextBox>("txtScale").Text);
        Assert.Equal(10, Measure(Preview(page)).ModuleSize);
        Host.Click(minus);
        Assert.Equal(5, Measure(Preview(page)).ModuleSize);

        // 已到 50 时 + 不再放大
        FieldInfo scale = typeof(MainPage).GetField("_scale", BindingFlags.NonPublic | BindingFlags.Instance);
        scale.SetValue(page, 50.0);
        Host.Click(plus);
        Assert.Equal(50.0, scale.GetValue(page));
        Assert.Equal("0.5", page.Find<TextBox>("txtScale").Text);
    }

    [Fact]
    public void ColourSliders_SwatchFollowsAndReleaseRecolours()
    {
        MainPage page = Start();
        Slider sliderForeR = page.Find<Slider>("sliderForeR"), sliderBackR = page.Find<Slider>("sliderBackR");

        Host.Do(() => sliderForeR.Value = 200);
        Assert.Equal(Color.FromArgb(255, 200, 0, 0), ((SolidColorBrush)page.Find<Rectangle>("ForegroundColorShow").Fill).Color);
        Assert.Contains(Black, Preview(page).Pixels);
        Host.Mouse(sliderForeR, "Up", 0, 0);
        Assert.Contains(unchecked((int)0xFFC80000), Preview(page).Pixels);
        Assert.Contains(-1, Preview(page).Pixels);
        Assert.DoesNotContain(Black, Preview(page).Pixels);

        // 只动背景的红色: 绿和蓝仍是 255
        Host.Do(() => sliderBackR.Value = 200);
        Host.Mouse(sliderBackR, "Up", 0, 0);
        Assert.Contains(unchecked((int)0xFFC8FFFF), Preview(page).Pixels);
        Assert.DoesNotContain(-1, Preview(page).Pixels);
    }

    [Fact]
    public void EmptyOrTooLongText_LeavesLastPicture()
    {
        MainPage page = Start();
        ImageSource last = page.Find<Image>("image1").Source;

        Host.Do(() => page.Find<TextBox>("txtData").Text = "");
        Assert.Same(last, page.Find<Image>("image1").Source);
        Host.Do(() => page.Find<TextBox>("txtData").Text = new string('x', 8000));
        Assert.Same(last, page.Find<Image>("image1").Source);
    }
}

public class PortalControlTests
{
    [Theory]
    [InlineData("VISCOM VISCOM0", Visibility.Collapsed)]
    [InlineData("VISCOM VISCOM0 VISCOM1", Visibility.Visible)]
    public void ControlPage_HidesOrShowsAdBrowsers(string strControl, Visibility expected)
    {
        MainPage page = Start(strControl);
        Assert.Equal(expected, page.Find<WebBrowser>("webBrowser1").Visibility);
        Assert.Equal(expected, page.Find<WebBrowser>("webBrowser2").Visibility);
    }

    [Theory]
    [InlineData("VISCOM VISCOM2", "webBrowser1")]
    [InlineData("VISCOM VISCOM3", "webBrowser2")]
    public void ControlPage_OpensAdvertisementThatCloses(string strControl, string strBrowser)
    {
        MainPage page = Start(strControl);
        Advertisement ad = Assert.IsType<Advertisement>(Assert.Single(Host.Windows));
        Assert.Equal(page.Find<WebBrowser>(strBrowser).Source, ad.Find<WebBrowser>("webBrowserAd").Source);

        Host.Click(ad.Find<Button>("btnClose"));
        Assert.Empty(Host.Windows);
    }

    [Fact]
    public void WithoutViscom_AddImageAndSaveDoNothing()
    {
        MainPage page = StartSignedIn("nothing");
        Host.FileAnswers.Enqueue(MakePicture(400, 300));

        Host.Click(page.Find<Button>("btnAddImage"));
        Assert.Single(Host.FileAnswers);
        Assert.IsType<WriteableBitmap>(page.Find<Image>("image1").Source);
        Host.Click(page.Find<Button>("btnSave"));
        Assert.Empty(Host.Windows);
    }

    [Fact]
    public void PortalUnreachable_PageStartsAndPreviews()
    {
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        try
        {
            MainPage page = StartSignedIn();
            Assert.Equal("http://www.sample-vendor.example", Decode(Preview(page)).Text);
            Host.FileAnswers.Enqueue(MakePicture(400, 300));
            Host.Click(page.Find<Button>("btnAddImage"));
            Assert.Single(Host.FileAnswers);
            Host.Click(page.Find<Button>("btnSave"));
            Assert.Empty(Host.Windows);
        }
        finally
        {
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}

public class PictureTests
{
    [Fact]
    public void AddImage_ShowsPictureWithCodeAndCentredHandle_CancelChangesNothing()
    {
        MainPage page = Start();
        Canvas canvas = page.Find<Canvas>("ImageCavans");
        ImageSource preview = page.Find<Image>("image1").Source;

        Host.Click(page.Find<Button>("btnAddImage"));
        Assert.Same(preview, page.Find<Image>("image1").Source);
        Assert.Null(canvas.FindName("rectBarcode"));

        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Host.Click(page.Find<Button>("btnAddImage"));
        Assert.Equal(1600, Assert.IsType<BitmapImage>(page.Find<Image>("image1").Source).PixelWidth);
        Rectangle rectBarcode = canvas.Find<Rectangle>("rectBarcode");
        Ellipse ellipse = canvas.Find<Ellipse>("ellipse");
        Assert.Equal(185 / 2.0, rectBarcode.Width);
        Assert.Equal(Visibility.Visible, ellipse.Visibility);
        Assert.Equal((double)rectBarcode.GetValue(Canvas.LeftProperty) + (rectBarcode.Width - ellipse.Width) / 2, ellipse.GetValue(Canvas.LeftProperty));
        Assert.Equal((double)rectBarcode.GetValue(Canvas.TopProperty) + (rectBarcode.Height - ellipse.Height) / 2, ellipse.GetValue(Canvas.TopProperty));
    }

    [Fact]
    public void DragHandle_MovesCodeAndHandleByMouseOffset()
    {
        MainPage page = Start();
        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Host.Click(page.Find<Button>("btnAddImage"));
        Rectangle rectBarcode = page.Find<Rectangle>("rectBarcode");
        Ellipse ellipse = page.Find<Ellipse>("ellipse");
        double dEllipseLeft = (double)ellipse.GetValue(Canvas.LeftProperty), dEllipseTop = (double)ellipse.GetValue(Canvas.TopProperty);

        Host.Mouse(ellipse, "Down", 40, 40);
        Host.Mouse(ellipse, "Move", 140, 90);
        Host.Mouse(ellipse, "Up", 140, 90);

        Assert.Equal(100.0, rectBarcode.GetValue(Canvas.LeftProperty));
        Assert.Equal(50.0, rectBarcode.GetValue(Canvas.TopProperty));
        Assert.Equal(dEllipseLeft + 100, ellipse.GetValue(Canvas.LeftProperty));
        Assert.Equal(dEllipseTop + 50, ellipse.GetValue(Canvas.TopProperty));
    }
}

public class SaveTests
{
    public static FunctionSetWindow Save(MainPage page)
    {
        Host.Click(page.Find<Button>("btnSave"));
        return Assert.IsType<FunctionSetWindow>(Assert.Single(Host.Windows));
    }

    [Fact]
    public void Save_PictureWithDraggedCode_WritesJpegWithCodeWherePlaced()
    {
        MainPage page = StartSignedIn();
        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Host.Click(page.Find<Button>("btnAddImage"));
        Ellipse ellipse = page.Find<Ellipse>("ellipse");
        Host.Mouse(ellipse, "Down", 40, 40);
        Host.Mouse(ellipse, "Move", 140, 90);
        Host.Mouse(ellipse, "Up", 140, 90);

        string strFile = System.IO.Path.Combine(strDir, "placed.jpg");
        FunctionSetWindow functionDialog = Save(page);
        Host.FileAnswers.Enqueue(strFile);
        Host.Click(functionDialog.Find<Button>("OKButton"));

        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(strFile);
        Assert.Equal((1600, 1200), (iWidth, iHeight));
        ZXing.Result result = Decode(iWidth, iHeight, pixels);
        Assert.Equal("http://www.sample-vendor.example", result.Text);
        // 画面上移动了 (100, 50), 图片是显示的 2 倍
        Assert.All(result.ResultPoints, point => Assert.InRange(point.X, 200, 385));
        Assert.All(result.ResultPoints, point => Assert.InRange(point.Y, 100, 285));
    }

    [Fact]
    public void Save_WithoutPicture_WritesCodeAlone()
    {
        MainPage page = StartSignedIn();
        string strFile = System.IO.Path.Combine(strDir, "code.jpg");
        FunctionSetWindow functionDialog = Save(page);
        Host.FileAnswers.Enqueue(strFile);
        Host.Click(functionDialog.Find<Button>("OKButton"));

        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(strFile);
        Assert.Equal((185, 185), (iWidth, iHeight));
        Assert.Equal("http://www.sample-vendor.example", Decode(iWidth, iHeight, pixels).Text);
    }

    [Fact]
    public void Save_CustomSizeFollowsRatio_LowerQualityGivesSmallerFile()
    {
        MainPage page = StartSignedIn();
        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Host.Click(page.Find<Button>("btnAddImage"));
        long[] sizes = new long[2];
        foreach (int iQuality in new[] { 100, 20 })
        {
            string strFile = System.IO.Path.Combine(strDir, "quality" + iQuality + ".jpg");
            FunctionSetWindow functionDialog = Save(page);
            Host.Click(functionDialog.Find<CheckBox>("chkCustomSize"));
            Host.Do(() =>
            {
                functionDialog.Find<TextBox>("txtWidth").Text = "800";
                functionDialog.Find<Slider>("sliderQuality").Value = iQuality;
            });
            Host.FileAnswers.Enqueue(strFile);
            Host.Click(functionDialog.Find<Button>("OKButton"));

            Assert.Equal((800, 600), (ReadJpeg(strFile).Width, ReadJpeg(strFile).Height));
            sizes[iQuality == 100 ? 0 : 1] = new FileInfo(strFile).Length;
        }
        Assert.True(sizes[1] < sizes[0]);
    }

    [Fact]
    public void Save_CancelOrCancelledSaveDialog_WritesNothing()
    {
        MainPage page = StartSignedIn();
        string strFile = System.IO.Path.Combine(strDir, "cancelled.jpg");
        Host.FileAnswers.Enqueue(strFile);
        Host.Click(Save(page).Find<Button>("CancelButton"));
        Assert.Empty(Host.Windows);

        Host.FileAnswers.Clear();
        Host.FileAnswers.Enqueue(null);
        Host.Click(Save(page).Find<Button>("OKButton"));
        Assert.False(File.Exists(strFile));
    }
}

public class LoginTests
{
    private static Login ClickMessage(MainPage page)
    {
        Host.Mouse(page.Find<StackPanel>("StackMessageBox").Children[0], "Up", 0, 0);
        Assert.Equal(Visibility.Collapsed, page.Find<StackPanel>("StackMessageBox").Visibility);
        return Assert.IsType<Login>(Assert.Single(Host.Windows));
    }

    private static void SignIn(Login login, string strUserName, string strPassword)
    {
        Host.Do(() =>
        {
            login.Find<TextBox>("txtUserName").Text = strUserName;
            login.Find<PasswordBox>("txtPassword").Password = strPassword;
        });
        Host.Click(login.Find<Button>("OKButton"));
        Assert.Empty(Host.Windows);
    }

    [Fact]
    public void Save_WithoutAccount_AsksForSignInAndKeepsAcceptedAccount()
    {
        MainPage page = Start(strAccounts: "user pass\n");
        Host.Click(page.Find<Button>("btnSave"));
        Assert.Equal(Visibility.Visible, page.Find<StackPanel>("StackMessageBox").Visibility);
        Assert.Equal(((App)Application.Current)._ResourcesStrins.strLoginTips, page.Find<TextBox>("MessageBoxEx").Text);

        // 空用户名与错误的密码: 显示消息, 单击后登录窗体回来
        SignIn(ClickMessage(page), "", "pass");
        Assert.Equal("Please enter the user name.", page.Find<TextBox>("MessageBoxEx").Text);
        SignIn(ClickMessage(page), "user", "wrong");
        Assert.Equal(Visibility.Visible, page.Find<StackPanel>("StackMessageBox").Visibility);
        SignIn(ClickMessage(page), "user", "pass");
        Assert.Equal(Visibility.Collapsed, page.Find<StackPanel>("StackMessageBox").Visibility);

        (Uri uri, string strTarget) = Assert.Single(Host.Navigations);
        Assert.Equal(("http://portal.sample-vendor.example/social-galleries/index.php/signup", "_blank"), (uri.ToString(), strTarget));
        using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamReader reader = new StreamReader(isoFile.OpenFile("Data.txt", FileMode.Open)))
            Assert.Equal("UserName=user;Password=pass;", reader.ReadToEnd());
        SaveTests.Save(page);
    }
}

public class UploadTests
{
    [Fact]
    public void Upload_PortalKeepsReducedJpeg()
    {
        MainPage page = StartSignedIn();
        Host.FileAnswers.Enqueue(MakePicture(1600, 1200));
        Host.Click(page.Find<Button>("btnAddImage"));
        FunctionSetWindow functionDialog = SaveTests.Save(page);
        Host.Click(functionDialog.Find<CheckBox>("chkUpload"));
        Host.Click(functionDialog.Find<Button>("OKButton"));

        UploadImageWindow uploadDialog = Assert.IsType<UploadImageWindow>(Assert.Single(Host.Windows));
        Assert.Equal("The image is uploaded.", uploadDialog.Find<TextBlock>("txtResult").Text);
        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(Assert.Single(Directory.GetFiles(System.IO.Path.Combine(strDir, "uploads"))));
        Assert.Equal((640, 480), (iWidth, iHeight));
    }

    [Fact]
    public void Upload_RefusedByPortal_SaysFailedAndKeepsNothing()
    {
        MainPage page = StartSignedIn();
        FunctionSetWindow functionDialog = SaveTests.Save(page);
        File.WriteAllText(System.IO.Path.Combine(strDir, "accounts.txt"), "");
        Host.Click(functionDialog.Find<CheckBox>("chkUpload"));
        Host.Click(functionDialog.Find<Button>("OKButton"));

        Assert.Equal("Upload failed.", Assert.IsType<UploadImageWindow>(Assert.Single(Host.Windows)).Find<TextBlock>("txtResult").Text);
        Assert.False(Directory.Exists(System.IO.Path.Combine(strDir, "uploads")));
    }
}
