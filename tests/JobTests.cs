// 每个工作经由宿主替身, 像用户一样操作 App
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

public class JobTests
{
    /// <summary>
    /// Text the page starts with in txtData; tests that decode the preview or a saved file with no
    /// other input expect this text back.
    /// </summary>
    private const string strDefault = "http://www.sample-vendor.example";

    [Fact]
    public void Start_ShowsDefaultsAndPreviewOfDefaultText()
    {
        MainPage page = Start();
        ComboBox cboVersion = page.Find<ComboBox>("cboVersion");
        // The version list holds exactly "Version 1" to "Version 20", in order, and starts on the
        // first entry.
        Assert.Equal(Enumerable.Range(1, 20).Select(i => "Version " + i), cboVersion.Items);
        Assert.Equal(0, cboVersion.SelectedIndex);
        Assert.Equal((strDefault, "0.5"), (page.Find<TextBox>("txtData").Text, page.Find<TextBox>("txtScale").Text));
        Assert.Equal(Colors.White, ((SolidColorBrush)page.Find<Rectangle>("BackgroundColorShow").Fill).Color);
        Assert.Equal(Colors.Black, ((SolidColorBrush)page.Find<Rectangle>("ForegroundColorShow").Fill).Color);
        Assert.Equal("http://portal.sample-vendor.example/myoindex.php?pcode=qrwritermaker", page.Find<WebBrowser>("webBrowser1").Source.ToString());
        Assert.Equal("http://portal.sample-vendor.example/myoindex2.php?pcode=qrwritermaker", page.Find<WebBrowser>("webBrowser2").Source.ToString());
        // The preview is only a bitmap, so the test checks it by decoding the QR code from its
        // pixels rather than by comparing images.
        Assert.Equal(strDefault, Decode(Preview(page)).Text);
    }

    [Fact]
    public void TextAndVersion_RedrawCode_EmptyOrTooLongTextKeepsLastPicture()
    {
        MainPage page = Start();
        Host.Do(() => page.Find<TextBox>("txtData").Text = "Hello QR");
        Assert.Equal("Hello QR", Decode(Preview(page)).Text);
        // Measure returns (pixels per module, modules per side); a QR code of version v has 17 +
        // 4v modules per side, so 21 means version 1, and 5 pixels per module is the default scale
        // of 0.5.
        Assert.Equal((5, 21), Measure(Preview(page)));
        // Index 4 is "Version 5": 17 + 4 × 5 = 37 modules, with the module size unchanged.
        Host.Do(() => page.Find<ComboBox>("cboVersion").SelectedIndex = 4);
        Assert.Equal((5, 37), Measure(Preview(page)));

        // 文本超出版本 5 的容量时取更大的版本
        Host.Do(() => page.Find<TextBox>("txtData").Text = new string('x', 200));
        // 200 characters don't fit version 5, so the code must grow past 37 modules and still
        // decode to the full text.
        Assert.True(Measure(Preview(page)).Modules > 37);
        Assert.Equal(new string('x', 200), Decode(Preview(page)).Text);

        // Empty text and 8000 characters, which is more than any QR version holds, must both leave
        // the image source unchanged; Assert.Same checks that it is the very same object, not an
        // equal one.
        ImageSource last = page.Find<Image>("image1").Source;
        Host.Do(() => page.Find<TextBox>("txtData").Text = "");
        Host.Do(() => page.Find<TextBox>("txtData").Text = new string('x', 8000));
        Assert.Same(last, page.Find<Image>("image1").Source);
    }

    [Fact]
    public void PlusMinus_ChangeModuleSizeWithinBounds()
    {
        MainPage page = Start();
        // At the lower bound, minus leaves the scale text at 0.5.
        Click(page, "minus");
        Assert.Equal("0.5", page.Find<TextBox>("txtScale").Text);
        // One plus from 0.5 shows 1, and the preview's modules grow from 5 to 10 pixels.
        Click(page, "plus");
        Assert.Equal("1", page.Find<TextBox>("txtScale").Text);
        Assert.Equal(10, Measure(Preview(page)).ModuleSize);

        // 已到 50 时 + 不再放大
        FieldInfo scale = typeof(MainPage).GetField("_scale", BindingFlags.NonPublic | BindingFlags.Instance);
        scale.SetValue(page, 50.0);
        Click(page, "plus");
        // Plus at 50 must change neither the field nor the text.
        Assert.Equal((50.0, "1"), (scale.GetValue(page), page.Find<TextBox>("txtScale").Text));
    }

    [Fact]
    public void ColourSliders_SwatchFollowsAndReleaseRecolours()
    {
        MainPage page = Start();
        Slider sliderForeR = page.Find<Slider>("sliderForeR"), sliderBackR = page.Find<Slider>("sliderBackR");
        // Moving a slider recolours the swatch at once, before any mouse-up.
        Host.Do(() => sliderForeR.Value = 200);
        Assert.Equal(Color.FromArgb(255, 200, 0, 0), ((SolidColorBrush)page.Find<Rectangle>("ForegroundColorShow").Fill).Color);
        // The preview is redrawn only on mouse-up over the slider; the foreground then has red 200
        // (0xC8) with green and blue 0, and no pure black module remains.
        Host.Mouse(sliderForeR, "Up", 0, 0);
        Assert.Contains(unchecked((int)0xFFC80000), Preview(page).Pixels);
        Assert.DoesNotContain(Black, Preview(page).Pixels);

        // 只动背景的红色: 绿和蓝仍是 255
        Host.Do(() => sliderBackR.Value = 200);
        Host.Mouse(sliderBackR, "Up", 0, 0);
        Assert.Contains(unchecked((int)0xFFC8FFFF), Preview(page).Pixels);
    }

    /// <summary>
    /// Each row gives the control.txt text, the expected visibility of both ad browsers, and which
    /// browser's Source the Advertisement window must copy; null means no window opens at all.
    /// </summary>
    [Theory]
    [InlineData("VISCOM VISCOM0", Visibility.Collapsed, null)]
    [InlineData("VISCOM VISCOM0 VISCOM1 VISCOM2", Visibility.Visible, "webBrowser1")]
    [InlineData("VISCOM VISCOM3", Visibility.Visible, "webBrowser2")]
    public void ControlPage_AdBrowsersAndAdvertisement(string strControl, Visibility visibility, string strAdBrowser)
    {
        MainPage page = Start(strControl);
        Assert.Equal(visibility, page.Find<WebBrowser>("webBrowser1").Visibility);
        Assert.Equal(visibility, page.Find<WebBrowser>("webBrowser2").Visibility);
        if (strAdBrowser == null)
        {
            Assert.Empty(Host.Windows);
            return;
        }
        // Assert.Single also fails if more than one window opened.
        Advertisement ad = Assert.IsType<Advertisement>(Assert.Single(Host.Windows));
        Assert.Equal(page.Find<WebBrowser>(strAdBrowser).Source, ad.Find<WebBrowser>("webBrowserAd").Source);
        // Closing the advertisement must remove it from the host's open windows.
        Click(ad, "btnClose");
        Assert.Empty(Host.Windows);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithoutViscomOrPortal_AddImageAndSaveDoNothing(bool bIsPortalReachable)
    {
        // When false, the proxy points at a local port other than the portal's, so the app's
        // portal requests don't reach it; both cases must behave the same.
        WebRequest.DefaultWebProxy = bIsPortalReachable ? PortalProxy : new WebProxy("http://127.0.0.1:9");
        try
        {
            // "no words" is a control text without the tokens the other tests use, while the
            // account is signed in, so only the control text keeps the buttons inert.
            MainPage page = StartSignedIn("no words");
            Assert.Equal(strDefault, Decode(Preview(page)).Text);
            Host.FileAnswers.Enqueue(MakePicture(400, 300));
            Click(page, "btnAddImage");
            Click(page, "btnSave");
            // The queued file answer is still there, which shows no file dialog was opened to take
            // it.
            Assert.Single(Host.FileAnswers);
            Assert.Empty(Host.Windows);
        }
        finally
        {
            // The portal proxy is restored even when an assertion fails, since later tests need
            // the portal and tests don't run in parallel.
            WebRequest.DefaultWebProxy = PortalProxy;
        }
    }

    [Fact]
    public void AddImage_ShowsPictureWithCodeAndCentredHandle_CancelChangesNothing()
    {
        MainPage page = Start();
        ImageSource preview = page.Find<Image>("image1").Source;
        // Nothing is queued in Host.FileAnswers, so the file dialog returns no file; the same
        // preview object and no rectBarcode show that cancelling changes nothing.
        Click(page, "btnAddImage");
        Assert.Same(preview, page.Find<Image>("image1").Source);
        Assert.Null(page.FindName("rectBarcode"));

        AddPicture(page);
        // The picture keeps its full 1600-pixel width as the image source, while the 800 × 600
        // page shows it at half size.
        Assert.Equal(1600, Assert.IsType<BitmapImage>(page.Find<Image>("image1").Source).PixelWidth);
        Rectangle rectBarcode = page.Find<Rectangle>("rectBarcode");
        Ellipse ellipse = page.Find<Ellipse>("ellipse");
        // The code is 185 pixels square on its own (see the save test below), so at half size its
        // frame is 92.5 wide.
        Assert.Equal(185 / 2.0, rectBarcode.Width);
        Assert.Equal(Visibility.Visible, ellipse.Visibility);
        // The handle's left and top are the frame's plus half the size difference, which puts its
        // centre on the frame's centre.
        Assert.Equal((double)rectBarcode.GetValue(Canvas.LeftProperty) + (rectBarcode.Width - ellipse.Width) / 2, ellipse.GetValue(Canvas.LeftProperty));
        Assert.Equal((double)rectBarcode.GetValue(Canvas.TopProperty) + (rectBarcode.Height - ellipse.Height) / 2, ellipse.GetValue(Canvas.TopProperty));
    }

    [Fact]
    public void DragHandle_MovesCodeAndHandleByMouseOffset()
    {
        MainPage page = Start();
        AddPicture(page);
        Ellipse ellipse = page.Find<Ellipse>("ellipse");
        // The handle's position is recorded before the drag, so the check afterwards is relative
        // to it.
        double dLeft = (double)ellipse.GetValue(Canvas.LeftProperty), dTop = (double)ellipse.GetValue(Canvas.TopProperty);
        Drag(page);
        // The frame ends at (100, 50), so it starts at (0, 0) and moves by exactly the mouse
        // offset.
        Assert.Equal((100.0, 50.0), ((double)page.Find<Rectangle>("rectBarcode").GetValue(Canvas.LeftProperty), (double)page.Find<Rectangle>("rectBarcode").GetValue(Canvas.TopProperty)));
        Assert.Equal((dLeft + 100, dTop + 50), ((double)ellipse.GetValue(Canvas.LeftProperty), (double)ellipse.GetValue(Canvas.TopProperty)));
    }

    [Fact]
    public void Save_PictureWithDraggedCode_WritesJpegWithCodeWherePlaced()
    {
        MainPage page = StartSignedIn();
        AddPicture(page);
        Drag(page);
        string strFile = SaveAs(page, "placed.jpg");

        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(strFile);
        Assert.Equal((1600, 1200), (iWidth, iHeight));
        ZXing.Result result = Decode(iWidth, iHeight, pixels);
        Assert.Equal(strDefault, result.Text);
        // 画面上移动了 (100, 50), 图片是显示大小的 2 倍
        Assert.All(result.ResultPoints, point => Assert.True(point.X > 200 && point.X < 385 && point.Y > 100 && point.Y < 285));
    }

    [Fact]
    public void Save_WithoutPictureWritesCodeAlone_CancelWritesNothing()
    {
        MainPage page = StartSignedIn();
        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(SaveAs(page, "code.jpg"));
        // With no picture, the saved file is the code alone at 185 × 185.
        Assert.Equal((185, 185), (iWidth, iHeight));
        Assert.Equal(strDefault, Decode(iWidth, iHeight, pixels).Text);

        // Cancel in the settings window leaves the queued path unused, so it is cleared; otherwise
        // the next save dialog would take it.
        string strCancelled = SaveAs(page, "cancelled.jpg", functionDialog => Click(functionDialog, "CancelButton"));
        Host.FileAnswers.Clear();
        string[] files = Directory.GetFiles(strDir);
        // A null file answer cancels the save dialog, and the folder listing must stay the same.
        SaveAs(page, null);
        Assert.Equal(files, Directory.GetFiles(strDir));
        Assert.False(File.Exists(strCancelled));
    }

    [Fact]
    public void Save_CustomSizeFollowsRatio_LowerQualityGivesSmallerFile()
    {
        MainPage page = StartSignedIn();
        AddPicture(page);
        // Each quality saves with a custom width of 800; the height must follow the picture's
        // 1600:1200 ratio and come out as 600.
        long[] sizes = new[] { 100, 20 }.Select(iQuality =>
        {
            string strFile = SaveAs(page, "quality" + iQuality + ".jpg", functionDialog =>
            {
                Click(functionDialog, "chkCustomSize");
                Host.Do(() => functionDialog.Find<TextBox>("txtWidth").Text = "800");
                Host.Do(() => functionDialog.Find<Slider>("sliderQuality").Value = iQuality);
                Click(functionDialog, "OKButton");
            });
            Assert.Equal((800, 600), (ReadJpeg(strFile).Width, ReadJpeg(strFile).Height));
            return new FileInfo(strFile).Length;
        }).ToArray();
        // The quality-20 file must be smaller than the quality-100 one.
        Assert.True(sizes[1] < sizes[0]);
    }

    [Fact]
    public void SaveWithoutAccount_AsksForSignInAndKeepsAcceptedAccount()
    {
        // The portal accepts user/pass, but Data.txt doesn't exist, so the app starts signed out.
        MainPage page = Start(strAccounts: "user pass\n");
        Click(page, "btnSave");
        Assert.Equal(Visibility.Visible, page.Find<StackPanel>("StackMessageBox").Visibility);
        Assert.Equal(((App)Application.Current)._ResourcesStrings.strLoginTips, page.Find<TextBox>("MessageBoxEx").Text);

        // 空用户名与错误的密码: 显示消息, 单击消息后登录窗体回来
        foreach ((string strUserName, string strPassword) in new[] { ("", "pass"), ("user", "wrong"), ("user", "pass") })
        {
            Host.Mouse(page.Find<StackPanel>("StackMessageBox").Children[0], "Up", 0, 0);
            Login login = Assert.IsType<Login>(Assert.Single(Host.Windows));
            Host.Do(() => login.Find<TextBox>("txtUserName").Text = strUserName);
            Host.Do(() => login.Find<PasswordBox>("txtPassword").Password = strPassword);
            Click(login, "OKButton");
            Assert.Empty(Host.Windows);
            Assert.Equal(strPassword == "wrong" || strUserName == "" ? Visibility.Visible : Visibility.Collapsed, page.Find<StackPanel>("StackMessageBox").Visibility);
        }

        (Uri uri, string strTarget) = Assert.Single(Host.Navigations);
        Assert.Equal(("http://portal.sample-vendor.example/social-galleries/index.php/signup", "_blank"), (uri.ToString(), strTarget));
        // The accepted account is stored in isolated storage in exactly this format.
        using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
        using (StreamReader reader = new StreamReader(isoFile.OpenFile("Data.txt", FileMode.Open)))
            Assert.Equal("UserName=user;Password=pass;", reader.ReadToEnd());
        Click(page, "btnSave");
        // Once signed in, Save goes straight to the settings window without asking again.
        Assert.IsType<FunctionSetWindow>(Assert.Single(Host.Windows));
    }

    [Fact]
    public void Upload_PortalKeepsReducedJpeg_RefusedUploadFails()
    {
        MainPage page = StartSignedIn();
        AddPicture(page);
        foreach (string strResult in new[] { "The image is uploaded.", "Upload failed." })
        {
            SaveAs(page, null, functionDialog =>
            {
                // 第二次: 登录之后门户不再接受该账号
                if (strResult == "Upload failed.")
                    File.WriteAllText(System.IO.Path.Combine(strDir, "accounts.txt"), "");
                Click(functionDialog, "chkUpload");
                Click(functionDialog, "OKButton");
            });
            UploadImageWindow uploadDialog = Assert.IsType<UploadImageWindow>(Assert.Single(Host.Windows));
            Assert.Equal(strResult, uploadDialog.Find<TextBlock>("txtResult").Text);
            Click(uploadDialog, "btnClose");
        }
        (int iWidth, int iHeight, int[] pixels) = ReadJpeg(Assert.Single(Directory.GetFiles(System.IO.Path.Combine(strDir, "uploads"))));
        Assert.Equal((640, 480), (iWidth, iHeight));
    }
}
