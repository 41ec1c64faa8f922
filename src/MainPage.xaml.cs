/*
 * Builds a QR code from the user's text, colours, version and scale, and either previews it alone
 * or lays it over a loaded JPEG or PNG photo as a draggable overlay. Canvas size changes, text and
 * option changes all call ShowBarCode, and the fit-to-canvas numbers from AdjustShowImageSize
 * decide how the overlay is shrunk on screen and mapped back to full-resolution pixels when
 * saving. Saving runs as a chain: read stored credentials, log in to a server, build the composite
 * bitmap, ask for output settings, then write a local JPEG and optionally upload a reduced copy.
 * Flags fetched from a server when the page loads gate adding images and saving, and choose
 * whether the embedded browsers and advertisement windows appear.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using QRWriterMaker;
using System.Windows.Media.Imaging;
using System.IO;
using ViscomsoftImageExt;
using ViscomsoftImageExt.IO.Jpeg;
using ViscomsoftImageExt.Utils;
using System.IO.IsolatedStorage;
using Viscomsoft.Silverlight.QRWriterLib;


namespace QRWriterMaker
{
    public partial class MainPage : UserControl
    {
        #region Member
 
 
        // 功能测试用 (与注册相关)
        private bool _bIsConnectHttp = true;
        /// <summary>
        /// Filled by Loading from the isolated-storage record and passed to Connect and
        /// UploadImageWindow; they stay empty until a stored record parses.
        /// </summary>
        string strUserName = "";
        string strPassword = "";  
        /// <summary>
        /// Hides the message panel after its interval and then calls ShowLoginUI, so a failed login
        /// leads to the login dialog without a click.
        /// </summary>
        DispatcherTimer _TimerShowMessage = new DispatcherTimer();
        // 变量用于更改背景色
        private int BackRValue;
        private int BackGValue;
        private int BackBValue;
        // 变量用于更改前景色
        private int ForeRValue;
        private int ForeGValue;
        private int ForeBValue;

        /// <summary>
        /// Packed colour values from RGB that are passed to EncodeQR; they change only when a
        /// slider button is released, not while it is dragged.
        /// </summary>
        private long fgColor;
        private long bgColor;
        private int _EccLevel;

        /// <summary>
        /// True only between left-button down and up on the drag handle; MouseMove ignores movement
        /// otherwise.
        /// </summary>
        private bool isDown = false;
        private bool _isFirstTimeToShow = true;

        // 条码对象
        Rectangle _rectBarcode;
        // 让该小圆球显示或隐藏
        Ellipse _ellipse;

        // 用于保存打开的位图
        WriteableBitmap _wtSource;
        // 用于保存出图
        WriteableBitmap _wtSave;

        // 示图控件的宽度
        private double _canvasWidth;
        // 示图控件的高度
        private double _canvasHeight;

        // 图片显示宽度
        private double _ShowBitmapWidth;
        // 图片显示高度
        private double _ShowBitmapHeight;

        // 图片宽度和展示宽度的差距
        private double _leftApartShowWidth;
        // 图片高度和展示高度的差距
        private double _topApartShowHeight;

        /// <summary>
        /// Source-image pixels per displayed pixel on each axis, used to map an on-screen overlay
        /// position to image coordinates when composing the saved bitmap.
        /// </summary>
        private double _leftApartRealWidthrate;
        private double _topApartRealHeightrate;
        // 水印示图左上角的绝对位置
        private double _leftPos;
        private double _topPos;

        // 水印条码左上角位置
        private double _leftPosBarCode;
        private double _topPosBarCode;

        // 鼠标按下的位置
        Point _downPos;
        // 维持条码的显示质量
        private double _barCodeZoomOut;

        // 老的条码位置
        private double _oldBarCodeLeftPos;
        private double _oldBarCodeTopPos;

        /// <summary>
        /// Passed to EncodeQR as its scale; the plus and minus buttons keep it between 0.5 and 50
        /// in steps of 0.5.
        /// </summary>
        private double _scale = 0.5;
        /// <summary>
        /// Set after the first successful encode so that loading a photo afterwards places the
        /// existing barcode on it.
        /// </summary>
        private bool isHasShowBarcode = false;
        // 条码宽度
        private double _OldbarCodeWidth;
        private double _OldbarCodeHeight;

        // 从服务器上获取此标题
        private bool _IsFindTitle = false;

        // 控制水印开关
        private bool _isViscom0, _isViscom1, _isViscom2, _isViscom3;

        // 控件刚加载完毕的状态
        private bool isInitCompleted = false;

        // 必须要重置登录
        private bool _bIsNeedLogin = false;
        #endregion


        #region  初始化函数
        public MainPage()
        {
            InitializeComponent();

            // Stays 1 until a photo is loaded, so without a photo the overlay is not shrunk.
            _barCodeZoomOut = 1;

            // 创建条码对象
            _rectBarcode = new Rectangle();
            // SaveBarCodeIntoRect looks this name up before it re-adds the rectangle to the
            // canvas.
            _rectBarcode.Name = "rectBarcode";

            // 默认的纠错等级
            _EccLevel = 1;

            // 显示版本号
            string strversion = (Application.Current as App)._ResourcesStrings.strVersion;
            // The last character of the resource string is dropped and the numbers 1 to 20 are
            // appended; item i stands for version i + 1 in ShowBarCode.
            strversion = strversion.Substring(0, strversion.Length - 1);
            for (int i = 0; i < 20; i++)
            {
                string strItem = string.Format("{0} {1}", strversion, i + 1);
                cboVersion.Items.Add(strItem);
            }

            // 设置selected版本号
            cboVersion.SelectedIndex = 0;

            // 设置二维码tb内容
            txtData.Text = "http://www.sample-vendor.example";
            // 设置默认scale值
            txtScale.Text = "0.5";

            // 设置滑动条的最大和最小值
            this.sliderBackR.Minimum = 0;
            this.sliderBackR.Maximum = 255;
            this.sliderBackR.Value = 255;

            this.sliderBackG.Minimum = 0;
            this.sliderBackG.Maximum = 255;
            this.sliderBackG.Value = 255;

            this.sliderBackB.Minimum = 0;
            this.sliderBackB.Maximum = 255;
            this.sliderBackB.Value = 255;

            // 设置滑动条的最大和最小值
            this.sliderForeR.Minimum = 0;
            this.sliderForeR.Maximum = 255;
            this.sliderForeR.Value = 0;

            this.sliderForeG.Minimum = 0;
            this.sliderForeG.Maximum = 255;
            this.sliderForeG.Value = 0;

            this.sliderForeB.Minimum = 0;
            this.sliderForeB.Maximum = 255;
            this.sliderForeB.Value = 0;

            fgColor = RGB(0, 0, 0);
            bgColor = RGB(255, 255, 255);

            // The ellipse is the drag handle for the overlay; ZIndex 100 keeps it above the
            // barcode rectangle, and it stays collapsed until SaveBarCodeIntoRect shows it.
            _ellipse = new Ellipse();
            _ellipse.Width = 12.0;
            _ellipse.Height = 12.0;
            _ellipse.Name = "ellipse";
            _ellipse.Fill = new SolidColorBrush(Colors.Yellow);
            _ellipse.Stroke = new SolidColorBrush(Colors.Red);

            this.ImageCanvas.Children.Add(_ellipse);
            _ellipse.SetValue(Canvas.LeftProperty, 0.0);
            _ellipse.SetValue(Canvas.TopProperty, 0.0);
            _ellipse.SetValue(Canvas.ZIndexProperty, 100);
            _ellipse.Visibility = Visibility.Collapsed;

            _ellipse.MouseLeftButtonDown += new MouseButtonEventHandler(_ellipse_MouseLeftButtonDown);
            _ellipse.MouseLeftButtonUp += new MouseButtonEventHandler(_ellipse_MouseLeftButtonUp);
            _ellipse.MouseMove += new MouseEventHandler(_ellipse_MouseMove);
            _ellipse.MouseEnter += new MouseEventHandler(_ellipse_MouseEnter);
            _ellipse.MouseLeave += new MouseEventHandler(_ellipse_MouseLeave);

            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            // Set last so that every guarded handler fired by the setup above is ignored.
            isInitCompleted = true;


            // TimeSpan(days, hours, minutes, seconds), so the message stays up for 10 seconds.
            _TimerShowMessage.Interval = new TimeSpan(0,0,0,10);
            _TimerShowMessage.Tick += new EventHandler(_TimerShowMessage_Tick);
        }



        void _TimerShowMessage_Tick(object sender, EventArgs e)
        {

            // Stopping here makes the timer fire once for each showMessageBox call.
            this._TimerShowMessage.Stop();

            this.StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();

        }
        

        /// <summary>
        /// Starts the flag download asynchronously; until FindTitle runs, _IsFindTitle is false and
        /// adding images or saving does nothing.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // 得到控制变量
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            webClient.OpenReadAsync(new Uri("http://portal.sample-vendor.example/myoindex.php", UriKind.Absolute));

            this.webBrowser1.Navigate(new Uri("http://portal.sample-vendor.example/myoindex.php?pcode=qrwritermaker"));
            this.webBrowser2.Navigate(new Uri("http://portal.sample-vendor.example/myoindex2.php?pcode=qrwritermaker"));
        }

        // 获取标题
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // On a failed download FindTitle is not called and every flag stays false.
            if (e.Error == null)
            {
                StreamReader reader = new StreamReader(e.Result);
                string strmsg = reader.ReadToEnd();
                reader.Close();

                FindTitle(strmsg);
            }
        }
        void FindTitle(string strmsg)
        {
            // The numbered markers all contain this substring, so any one of them also sets
            // _IsFindTitle.
            if (strmsg.IndexOf("VISCOM") < 0)
            {
                _IsFindTitle = false;
            }
            else
            {
                _IsFindTitle = true;
            }

            if (strmsg.IndexOf("VISCOM0") < 0)
            {
                _isViscom0 = false;
            }
            else
            {
                _isViscom0 = true;
            }
            if (strmsg.IndexOf("VISCOM1") < 0)
            {
                _isViscom1 = false;
            }
            else
            {
                _isViscom1 = true;
            }
            if (strmsg.IndexOf("VISCOM2") < 0)
            {
                _isViscom2 = false;
            }
            else
            {
                _isViscom2 = true;
            }
            if (strmsg.IndexOf("VISCOM3") < 0)
            {
                _isViscom3 = false;
            }
            else
            {
                _isViscom3 = true;

            }

            // The checks run in order, so if markers 0 and 1 are both present the browsers end up
            // visible; markers 2 and 3 each open their own advertisement window, so both can show.
            if (_isViscom0)
            {
                this.webBrowser1.Visibility = Visibility.Collapsed;
                this.webBrowser2.Visibility = Visibility.Collapsed;
            }
            if (_isViscom1)
            {
                this.webBrowser1.Visibility = Visibility.Visible;
                this.webBrowser2.Visibility = Visibility.Visible;
            }
            if (_isViscom2)
            {
                Advertisement ad = new Advertisement(false, this);
                ad.Show();
            }

            if (_isViscom3)
            {
                Advertisement ad = new Advertisement(true, this);
                ad.Show();
            }

        }
        #endregion

        #region 生成qrbarcode函数
        /// <summary>
        /// 将红、绿、蓝分量组合成不透明的颜色值
        /// </summary>
        /// <param name="r">红色分量</param>
        /// <param name="g">绿色分量</param>
        /// <param name="b">蓝色分量</param>
        /// <returns></returns>
        long RGB(int r, int g, int b)
        {
            // The 32-bit int is built first and then widened to long, so alpha sits in the top
            // byte: RGB(255, 0, 0) gives 0xFFFF0000 as an int, which is negative before widening.
            return b | (g << 8) | (r << 16) | unchecked((int)0XFF000000);
        }

        /// <summary>
        /// Re-encodes the barcode from the current text, error correction level, version, colours
        /// and scale, and updates either the overlay rectangle or the stand-alone preview.
        /// </summary>
        void ShowBarCode()
        {

            char[] chData = txtData.Text.ToCharArray();
            Viscomsoft.Silverlight.QRWriterLib.QRWriterLib qrWriter = new Viscomsoft.Silverlight.QRWriterLib.QRWriterLib();

            //条码结果
            WriteableBitmap wtBarcode = null;
            qrWriter.SetKey(1234);

            // Version is the combo index plus one, and _scale is passed as a float.
            wtBarcode = qrWriter.EncodeQR(wtBarcode, chData, _EccLevel, cboVersion.SelectedIndex + 1, 10, fgColor, bgColor, (float)_scale, 0);

            // A null result leaves the previous barcode, its sizes and isHasShowBarcode unchanged.
            if (wtBarcode == null)
                return;
            // With a photo loaded, the barcode becomes the overlay rectangle's fill and
            // SaveBarCodeIntoRect places it on the canvas.
            if (_wtSource != null)
            {

                ImageBrush brush = new ImageBrush();
                brush.ImageSource = wtBarcode;

                _rectBarcode.Fill = brush;

                _rectBarcode.Width = wtBarcode.PixelWidth;
                _rectBarcode.Height = wtBarcode.PixelHeight;

                // These keep the full generated pixel size; the on-screen rectangle is this size
                // divided by _barCodeZoomOut.
                _OldbarCodeWidth = _rectBarcode.Width;
                _OldbarCodeHeight = _rectBarcode.Height;

                SaveBarCodeIntoRect();

            }
            else
            {
                // Without a photo, image1 shows a square preview, while the rectangle keeps the
                // full-size barcode that saveQRbarcode renders directly.
                this.image1.Source = AdjustBarcodeShowSize(wtBarcode);


                ImageBrush brush = new ImageBrush();
                brush.ImageSource = wtBarcode;

                _rectBarcode.Fill = brush;

                _rectBarcode.Width = wtBarcode.PixelWidth;
                _rectBarcode.Height = wtBarcode.PixelHeight;


                _OldbarCodeWidth = _rectBarcode.Width;
                _OldbarCodeHeight = _rectBarcode.Height;

            }

            isHasShowBarcode = true;


        }
        #endregion

        #region AdjustShowImageSize
        // 调整barcode的显示位置
        WriteableBitmap AdjustBarcodeShowSize(WriteableBitmap bmp)
        {
            // Smaller barcodes are centred in a square of canvas height: a 250-pixel barcode on a
            // 400-high canvas is offset by (400 - 250) / 2 = 75 on both axes.
            if (bmp.PixelHeight < _canvasHeight)
            {
                TranslateTransform translate = new TranslateTransform();

                translate.X = (_canvasHeight - bmp.PixelHeight) / 2.0;
                translate.Y = (_canvasHeight - bmp.PixelHeight) / 2.0;

                Image img0 = new Image();

                img0.Source = bmp;

                img0.Width = bmp.PixelWidth;
                img0.Height = bmp.PixelHeight;

                // Both sides use _canvasHeight, so the preview is always square regardless of
                // canvas width.
                WriteableBitmap bImage = new WriteableBitmap((int)_canvasHeight, (int)_canvasHeight);
                bImage.Render(img0, translate);
                bImage.Invalidate();
                return bImage;
            }
            else
            {

                // Barcodes at least as tall as the canvas are scaled down to fill the square
                // instead of being cropped.
                Image img0 = new Image();

                img0.Source = bmp;

                img0.Width = _canvasHeight;
                img0.Height = _canvasHeight;

                WriteableBitmap bImage = new WriteableBitmap((int)_canvasHeight, (int)_canvasHeight);
                bImage.Render(img0, null);
                bImage.Invalidate();
                return bImage;
            }
        }
        #endregion


        #region  出图设置
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saving goes through Loading, Connect and saveQRbarcode; the file is written only
            // after a successful login and the settings dialog.
            Loading();
            
        }

        /// <summary>
        /// Runs after the settings dialog closes; by then saveQRbarcode has already built _wtSave,
        /// because that dialog is shown without blocking.
        /// </summary>
        void functionDialog_Closed(object sender, EventArgs e)
        {

            if ((sender as FunctionSetWindow).DialogResult == true)
            {

                int iJPEGQuality = (sender as FunctionSetWindow)._iJPEGQuality;
                int iWidth = (sender as FunctionSetWindow).iWidth;
                int iHeight = (sender as FunctionSetWindow).iHeight;
                bool bisUpload = (sender as FunctionSetWindow)._bIsUpload;
                string strNameSuffix = (sender as FunctionSetWindow)._strNameSuffix;

                // With a custom size, _wtSave is re-rendered through an Image with uniform
                // stretch, which keeps the aspect ratio inside iWidth by iHeight.
                if ((sender as FunctionSetWindow)._bIsCustomSize)
                {

                    Image imgTemp = new Image();
                    imgTemp.Source = this._wtSave;
                    imgTemp.Width = iWidth;
                    imgTemp.Height = iHeight;
                    imgTemp.Stretch = Stretch.Uniform;

                    _wtSave = new WriteableBitmap(imgTemp, null);
                    _wtSave.Invalidate();

                }

                            // 保存为本地jpg文件
                            SaveFileDialog saveDialog = new SaveFileDialog();
                            // The local JPEG is written at the chosen quality; cancelling the
                            // dialog skips only this step and the upload below still runs.
                            saveDialog.Filter = "Jpeg File(*.jpg)|*.jpg";

                            if (saveDialog.ShowDialog() == true)
                            {
                                Stream fileStream = saveDialog.OpenFile();
                                JpegEncoder fileEncoder = new JpegEncoder();
                                fileEncoder.Quality = iJPEGQuality;
                                ExtendedImage extImage = ImageExtensions.ToImage(_wtSave);
                                fileEncoder.Encode(extImage, fileStream);
                                fileStream.Close();
                            }

                            // 上传
                            int iRandom = DateTime.Now.Second;

                            JpegEncoder encoder = new JpegEncoder();
                            // The upload copy is reduced first, encoded to a base64 JPEG string,
                            // then decoded back to bytes so it can be wrapped in a stream.
                            string strBase64 = encoder.EncodeToString(ReduceUploadImageSize(_wtSave));
                            byte[] bto64 = System.Convert.FromBase64String(strBase64);
                            Stream ms2 = new MemoryStream(bto64);

                            // The stream is built even when upload is off; only bisUpload decides
                            // whether UploadImageWindow is opened.
                            if (ms2 != null && ms2.Length > 0 )
                            {
                                if (bisUpload)
                                {

                                    // iRandom is the current second, 0 to 59, passed with the
                                    // stored credentials.
                                    UploadImageWindow uploadDialog = new UploadImageWindow(iRandom, ms2, strUserName, strPassword);
                                    uploadDialog.Show();

                                    
                                }

                            }
                                
                           
                     
            }
        
        }

        #region 最后出来的jpg的大小过大，将其变小
        /*
        * 如果图片的高度或者宽度大于2000，将其缩小为0.6；
        * 如果小于等于2000大于1000，将其缩小为0.4；否则不变
        */
        WriteableBitmap ReduceUploadImageSize(WriteableBitmap wtsave)         
        {
            // A 2500x1500 image is over 2000, so it becomes 1500x900; a 1200x800 image is only
            // over 1000, so it becomes 480x320; 1000x1000 stays the same.
            Image img = new Image();
            img.Source = wtsave;
            img.Width = wtsave.PixelWidth;
            img.Height = wtsave.PixelHeight;

            if (wtsave.PixelWidth > 2000 || wtsave.PixelHeight > 2000)
            {
                img.Width = wtsave.PixelWidth * 0.6;
                img.Height = wtsave.PixelHeight * 0.6;
                img.Stretch = Stretch.Uniform;
            }
            else if (wtsave.PixelWidth > 1000 || wtsave.PixelHeight > 1000)
            {
                img.Width = wtsave.PixelWidth * 0.4;
                img.Height = wtsave.PixelHeight * 0.4;
                img.Stretch = Stretch.Uniform;
            }

            // Rendering the sized Image produces a new bitmap at the reduced size; the input
            // bitmap is not changed.
            WriteableBitmap bimg = new WriteableBitmap(img, null);
            bimg.Invalidate();

            return bimg;

        }
        #endregion
        #endregion
        #region 更改颜色
        /// <summary>
        /// 在条码反色时，前景与背景滑动条开始滑动时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackColorValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates only the preview swatch while the slider moves; bgColor and the barcode
            // change in BackColorMouseLeftButtonUp.
            BackRValue = Convert.ToInt32(this.sliderBackR.Value);
            BackGValue = Convert.ToInt32(this.sliderBackG.Value);
            BackBValue = Convert.ToInt32(this.sliderBackB.Value);

            BackgroundColorShow.Fill = new SolidColorBrush(Color.FromArgb(255, Convert.ToByte(BackRValue), Convert.ToByte(BackGValue), Convert.ToByte(BackBValue)));
        }
          /// <summary>
          /// 在条码反色时，前景与背景滑动条开始滑动时触发
          /// </summary>
          /// <param name="sender"></param>
          /// <param name="e"></param>
        private void ForeColorValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Swatch-only update like BackColorValueChanged; fgColor is committed in
            // ForeColorMouseLeftButtonUp.
            ForeRValue = Convert.ToInt32(this.sliderForeR.Value);
            ForeGValue = Convert.ToInt32(this.sliderForeG.Value);
            ForeBValue = Convert.ToInt32(this.sliderForeB.Value);

            ForegroundColorShow.Fill = new SolidColorBrush(Color.FromArgb(255, Convert.ToByte(ForeRValue), Convert.ToByte(ForeGValue), Convert.ToByte(ForeBValue)));
        }
        #endregion

        #region 添加图片、保存图片 函数
        /// <summary>
        /// 添加图片按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            // Adding an image is blocked until the server flags report _IsFindTitle.
            if (_IsFindTitle == false)
            {
                return;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Jpeg(*.jpg)|*.jpg|Png(*.png)|*.png";
            dlg.Multiselect = false;

            if ((bool)dlg.ShowDialog())
            {
                Stream ms = dlg.File.OpenRead();
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(ms);

                // The pixel copy supplies dimensions for fitting and is the base of the saved
                // composite; image1 shows the decoded bitmap.
                _wtSource = new WriteableBitmap(bitmap);
                _wtSource.Invalidate();

                image1.Source = bitmap;

                // Recomputes the fit, margins and zoom for the new photo, which also resets the
                // overlay position to the photo's top-left corner.
                AdjustShowImageSize();

                // A barcode made before the photo was loaded is placed on it straight away.
                if (isHasShowBarcode)
                    SaveBarCodeIntoRect();
            }
         

        }

        // 将条码保存在条码对象中
        void SaveBarCodeIntoRect()
        {

            // The rectangle is removed before being re-added because an element cannot be added to
            // the same Children collection twice.
            if (ImageCanvas.FindName("rectBarcode") != null)
                ImageCanvas.Children.Remove(_rectBarcode);

            // With a 250-pixel barcode and _barCodeZoomOut 2.5, the overlay is drawn 100 pixels
            // wide; saveQRbarcode scales it back up to 250 image pixels.
            _rectBarcode.Width = _OldbarCodeWidth / (_barCodeZoomOut);
            _rectBarcode.Height = _OldbarCodeHeight / (_barCodeZoomOut);

            this.ImageCanvas.Children.Add(_rectBarcode);
            _rectBarcode.SetValue(Canvas.LeftProperty, _oldBarCodeLeftPos);
            _rectBarcode.SetValue(Canvas.TopProperty, _oldBarCodeTopPos);

            _rectBarcode.Visibility = Visibility.Visible;

            // Centres the handle on the barcode: a 100-pixel overlay at left 0 puts the 12-pixel
            // handle at (100 - 12) / 2 = 44.
            _ellipse.SetValue(Canvas.LeftProperty, _oldBarCodeLeftPos + ((_rectBarcode.Width - _ellipse.Width) / 2.0));
            _ellipse.SetValue(Canvas.TopProperty, _oldBarCodeTopPos + ((_rectBarcode.Height - _ellipse.Height) / 2.0));
            _ellipse.Visibility = Visibility.Visible;

        }
        #endregion


        #region 处理水印与条码的鼠标事件
        /// <summary>
        /// 让条码在界面上移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDown)
            {
                // Both the handle and the barcode move by the pointer's offset from the press
                // point, measured from positions stored at button-down, so they move together
                // without drift.
                Point currentPos = e.GetPosition(this.ImageCanvas);

                // 水印位置
                double X = currentPos.X - _downPos.X;
                double Y = currentPos.Y - _downPos.Y;



                // 条码位置
                (sender as FrameworkElement).SetValue(Canvas.LeftProperty,
                      _leftPos + X);

                (sender as FrameworkElement).SetValue(Canvas.TopProperty,
                   _topPos + Y);

                // 条码位置
                _rectBarcode.SetValue(Canvas.LeftProperty, _leftPosBarCode + X);
                    
                _rectBarcode.SetValue(Canvas.TopProperty, _topPosBarCode + Y);

                // Storing the new position lets SaveBarCodeIntoRect put the overlay back in the
                // same place after a re-encode.
                _oldBarCodeLeftPos = _leftPosBarCode + X;
                _oldBarCodeTopPos = _topPosBarCode + Y;

            }
        }
        /// <summary>
        /// 当鼠标完全离开条码位置时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ellipse_MouseLeave(object sender, MouseEventArgs e)
        {
            _ellipse.Cursor = Cursors.Arrow;
    
        }
        /// <summary>
        /// 当鼠标进入条码位置时触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ellipse_MouseEnter(object sender, MouseEventArgs e)
        {
            _ellipse.Cursor = Cursors.Hand;
        }
        /// <summary>
        /// 鼠标左键离开 定位条码事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ellipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture returns mouse events to other elements; without it the handle
            // would keep receiving every move.
            isDown = false;
            (sender as FrameworkElement).ReleaseMouseCapture();

           
        }

        /// <summary>
        /// 鼠标点击条码定位处 定位条码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point and the starting positions of the handle and barcode, then
            // captures the mouse so fast drags that leave the handle keep sending moves.
            isDown = true;
            _downPos = e.GetPosition(this.ImageCanvas);

            // 水印位置
            _leftPos = (double)(sender as FrameworkElement).GetValue(Canvas.LeftProperty);
            _topPos = (double)(sender as FrameworkElement).GetValue(Canvas.TopProperty);

            _leftPosBarCode = (double)_rectBarcode.GetValue(Canvas.LeftProperty);
            _topPosBarCode = (double)_rectBarcode.GetValue(Canvas.TopProperty);

            (sender as FrameworkElement).CaptureMouse();

        }
        #endregion

        #region 响应Canvas大小改变事件
        /// <summary>
        /// 当图像显示区域(Canvas)大小发生变化时，调用的函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Canvas size feeds both the preview square and the photo fit, so both are recomputed
            // here.
            _canvasWidth = e.NewSize.Width;
            _canvasHeight = e.NewSize.Height;

            // The barcode is re-encoded before the photo fit is recalculated, so
            // SaveBarCodeIntoRect in ShowBarCode uses the zoom and position from the previous fit.
            ShowBarCode();

            if (_wtSource != null)
                AdjustShowImageSize();

        }
        /// <summary>
        /// 用于修改当载入图片时 在展示区域的显示大小
        /// </summary>
        void AdjustShowImageSize()
        {
            // Fits the photo while keeping its aspect ratio: 2000x1000 on an 800x600 canvas gives
            // 2.5 > 1.67, so width 800, height 400, margins 0 and 100, and both rates 2.5.
            if ((double)_wtSource.PixelWidth / _canvasWidth > (double)_wtSource.PixelHeight / _canvasHeight)
            {
                _ShowBitmapWidth = _canvasWidth;
                _ShowBitmapHeight = _canvasWidth / ((double)_wtSource.PixelWidth / (double)_wtSource.PixelHeight);
            }
            else
            {
                _ShowBitmapHeight = _canvasHeight;
                _ShowBitmapWidth = _canvasHeight * ((double)_wtSource.PixelWidth / (double)_wtSource.PixelHeight);
            }

            _leftApartShowWidth = (_canvasWidth - _ShowBitmapWidth) / 2.0;
            _topApartShowHeight = (_canvasHeight - _ShowBitmapHeight) / 2.0;

            // The overlay is moved to the top-left corner of the displayed photo whenever the fit
            // is recalculated.
            _oldBarCodeLeftPos = _leftApartShowWidth;
            _oldBarCodeTopPos = _topApartShowHeight;


            _leftApartRealWidthrate = (double)_wtSource.PixelWidth / _ShowBitmapWidth;
            _topApartRealHeightrate = (double)_wtSource.PixelHeight / _ShowBitmapHeight;

            //  为了保证条码的高清
            if (_leftApartRealWidthrate > _topApartRealHeightrate)
            {
                // The larger rate is used so the overlay is shrunk enough that, scaled back by
                // this factor, it keeps its generated pixel size in the saved image.
                _barCodeZoomOut = _leftApartRealWidthrate;
            }
            else
            {
                _barCodeZoomOut = _topApartRealHeightrate;
            }



        }
        #endregion

        #region Scale控制

        private void plus_Click(object sender, RoutedEventArgs e)
        {
            // Stops at 50; from 49.5 one click reaches 50 and further clicks do nothing.
            if (_scale >= 50)
                return;
            _scale += 0.5;
            txtScale.Text = _scale.ToString();
        }

        private void minus_Click(object sender, RoutedEventArgs e)
        {
            // Stops at 0.5, the smallest scale.
            if (_scale <= 0.5)
                return;
            _scale -= 0.5;
            txtScale.Text = _scale.ToString();
        }
        #endregion

        #region 文本框信息改变 确认是否显示
        private void txtData_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Ignores the change fired while the constructor sets the default text.
            if (isInitCompleted == false)
                return;
            ShowBarCode();
        }

        private void cboVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitCompleted == false)
                return;
            ShowBarCode();
        }

        /// <summary>
        /// The buttons change the text after updating _scale, and ShowBarCode reads _scale, so
        /// typing into this box re-encodes with an unchanged scale.
        /// </summary>
        private void txtScale_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInitCompleted == false)
                return;
            ShowBarCode();
        }

        /// <summary>
        /// Commits a foreground colour when a slider is released, re-encoding the barcode once
        /// instead of on every value change.
        /// </summary>
        private void ForeColorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (isInitCompleted == false)
                return;

            // Only the released slider's component is re-read; the other two keep the values
            // stored by ForeColorValueChanged.
            if (sender == sliderForeR)
            {
                ForeRValue = Convert.ToInt32(this.sliderForeR.Value);
            }
            else if (sender == sliderForeG)
            {
                ForeGValue = Convert.ToInt32(this.sliderForeG.Value);
            }
            else if (sender == sliderForeB)
            {
                ForeBValue = Convert.ToInt32(this.sliderForeB.Value);
            }

            ForegroundColorShow.Fill = new SolidColorBrush(Color.FromArgb(255, Convert.ToByte(ForeRValue), Convert.ToByte(ForeGValue), Convert.ToByte(ForeBValue)));

            fgColor = RGB(ForeRValue, ForeGValue, ForeBValue);
            ShowBarCode();

            

        }

        private void BackColorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isInitCompleted == false)
                return;

            if (sender == sliderBackR)
            {
                BackRValue = Convert.ToInt32(this.sliderBackR.Value);
            }
            else if (sender == sliderBackG)
            {
                BackGValue = Convert.ToInt32(this.sliderBackG.Value);
            }
            else if (sender == sliderBackB)
            {
                BackBValue = Convert.ToInt32(this.sliderBackB.Value);
            }

            BackgroundColorShow.Fill = new SolidColorBrush(Color.FromArgb(255, Convert.ToByte(BackRValue), Convert.ToByte(BackGValue), Convert.ToByte(BackBValue)));

            // Same commit as the foreground handler: pack the colour, then re-encode.
            bgColor = RGB(BackRValue, BackGValue, BackBValue);
            ShowBarCode();
        }
        #endregion

        /// <summary>
        /// Clicking the message dismisses it early and runs the same path as the timer.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._TimerShowMessage.Stop();

            this.StackMessageBox.Visibility = Visibility.Collapsed;
            ShowLoginUI();
        }


        #region MessageBox 显示逻辑
        /// <summary>
        /// Opens the login dialog only when a login is required; the first time it also opens the
        /// signup page in a new window.
        /// </summary>
        private void ShowLoginUI()
        {
            if (this._bIsNeedLogin == true)
            {
                if (this._bIsConnectHttp == true)
                {
                    // Cleared first so the signup page opens at most once per session.
                    _bIsConnectHttp = false;

                    MyHyperlinkButton myButton = new MyHyperlinkButton();
                    myButton.NavigateUri = new Uri("http://portal.sample-vendor.example/social-galleries/index.php/signup");
                    myButton.TargetName = "_blank";
                    myButton.ClickMe();
                }


                Login loginDialog = new Login();
                loginDialog.MessageBoxChange += new EventHandler<EventArgs>(loginDialog_MessageBoxChange);
                loginDialog.Show();
                loginDialog.Closed += new EventHandler(loginDialog_Closed);
            }
        }


        /// <summary>
        /// The login dialog reports through this event whether a new login is still needed, plus
        /// text to show in the message panel.
        /// </summary>
        void loginDialog_MessageBoxChange(object sender, EventArgs e)
        {

            this._bIsNeedLogin = ((Login)sender)._bIsNeedResetLogin;

            showMessageBox(((Login)sender).strValue);
        }

        /// <summary>
        /// Restarting the timer gives each message its full 10 seconds before ShowLoginUI runs.
        /// </summary>
        private void showMessageBox(string strValue)
        {
            this._TimerShowMessage.Start();

            this.StackMessageBox.Visibility = Visibility.Visible;
            MessageBoxEx.Text = strValue;

        }
        #endregion

        #region 连接服务器
        public void Connect(string strUserName, string strUserPassword)
        {

            // Both values are escaped so characters such as & or = stay inside their own
            // parameter; null becomes an empty string.
            string strMid = string.Format("?username={0}&password={1}", Uri.EscapeDataString(strUserName ?? ""), Uri.EscapeDataString(strUserPassword ?? ""));

            string strConnectURI = "http://portal.sample-vendor.example/social-galleries/index.php/login2/" + strMid;

            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted2);
            webClient.OpenReadAsync(new Uri(strConnectURI, UriKind.Absolute));

          
        }

        void webClient_OpenReadCompleted2(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader reader = new StreamReader(e.Result);
                string strmsg = reader.ReadToEnd();
                reader.Close();

                // Only the exact text "success" counts as a login; any other reply sets
                // _bIsNeedLogin.
                if (strmsg == "success")
                {

                    saveQRbarcode();

                }
                else
                {
                    this._bIsNeedLogin = true;
                    // While the signup page has not been opened, the tips message is shown first
                    // and ShowLoginUI follows when it closes; later failures go straight to the
                    // login dialog.
                    if (this._bIsConnectHttp == true)
                    {

                        showMessageBox((Application.Current as App)._ResourcesStrings.strLoginTips);

                    }
                    else
                    {
                        ShowLoginUI();
                    }

                }
            }
            else
            {
                // 连接服务器失败, 显示错误信息
                showMessageBox(e.Error.Message);
            }

        }



        // 处理 登录窗体关闭的事件
        void loginDialog_Closed(object sender, EventArgs args)
        {
            // A cancelled or failed dialog leaves _bIsNeedLogin true, so the next failed save
            // shows the dialog again.
            if ((sender as Login).DialogResult == true)
                _bIsNeedLogin = false;
            else
                _bIsNeedLogin = true;
           
        }
        #endregion




        #region 操作文件数据
        /// <summary>
        /// Reads stored credentials from isolated storage and always ends with a call to Connect,
        /// using whatever values parsing reached.
        /// </summary>
        private void Loading()
        {
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // OpenOrCreate makes an empty file on first use, which takes the short-record
                // branch below.
                IsolatedStorageFileStream file = new IsolatedStorageFileStream("Data.txt", FileMode.OpenOrCreate, isoFile);


                StreamReader sr = new StreamReader(file);

                string strUserData;
                strUserData = sr.ReadToEnd();

                // A record of 9 characters or fewer cannot hold a name after the 9-character
                // prefix, so the current fields are used unchanged.
                if (strUserData.Length <= 9)
                {
                    Connect(strUserName, strPassword);
                    file.Dispose();
                    file.Close();
                    isoFile.Dispose();

                    return;
                }

                // The first ';' ends the user name; the record must have it at index 9 or later.
                int iUserNameEnd = strUserData.IndexOf(';');
                if (iUserNameEnd == -1)
                {
                    Connect(strUserName, strPassword);
                    file.Dispose();
                    file.Close();
                    isoFile.Dispose();

                    return;
                }

                // The name is the text from index 9 up to the first ';', so a 9-character prefix
                // followed by "abc;" gives "abc".
                strUserName = strUserData.Substring(9, iUserNameEnd - 9);

                string strPasswordPart = strUserData.Substring(iUserNameEnd + 1);

                int iPasswordEnd = strPasswordPart.IndexOf(';');
                if (iPasswordEnd == -1)
                {
                    Connect(strUserName, strPassword);
                    file.Dispose();
                    file.Close();
                    isoFile.Dispose();

                    return;
                }

                // The password section repeats the pattern: skip 9 characters after the first ';'
                // and read up to the next ';'.
                strPassword = strPasswordPart.Substring(9, iPasswordEnd - 9);
                file.Dispose();
                file.Close();
                isoFile.Dispose();
            }

            Connect(strUserName, strPassword);


          
        }


        // 保存QR条码成图片并上传
        void saveQRbarcode()
        {
           
            // 未取到信息
            if (_IsFindTitle == false)
            {
                // Saving is blocked until the server flags report _IsFindTitle.
                return;
            }


            // The aspect ratio given to the settings dialog comes from the photo when one is
            // loaded, otherwise from the barcode.
            double fWidthHeightRate = 0;
            if (_wtSource != null)
            {
                fWidthHeightRate = (double)_wtSource.PixelWidth / (double)_wtSource.PixelHeight;
            }
            else
            {
                fWidthHeightRate = _rectBarcode.Width / _rectBarcode.Height;
            }


            // Show does not block, so the composition below finishes before the user can close the
            // dialog and trigger functionDialog_Closed.
            FunctionSetWindow functionDialog = new FunctionSetWindow(fWidthHeightRate);
            functionDialog.Show();
            functionDialog.Closed += new EventHandler(functionDialog_Closed);

            if (_wtSource != null)
            {

                // 合成图像
                Image imgComposition = new Image();
                imgComposition.Source = _wtSource;


                // The composite starts as a full-resolution copy of the photo.
                _wtSave = new WriteableBitmap(imgComposition, null);
                _wtSave.Invalidate();

                double leftPos = (double)_rectBarcode.GetValue(Canvas.LeftProperty);
                double topPos = (double)_rectBarcode.GetValue(Canvas.TopProperty);

                TranslateTransform translate = new TranslateTransform();
                // Canvas position is converted to image pixels: left 150 with margin 0 and rate
                // 2.5 gives 375.
                translate.X = (leftPos - _leftApartShowWidth) * _leftApartRealWidthrate;
                translate.Y = (topPos - _topApartShowHeight) * _topApartRealHeightrate;

                // The overlay is enlarged to its generated pixel size only for this render.
                _rectBarcode.Width = _rectBarcode.Width * _barCodeZoomOut;
                _rectBarcode.Height = _rectBarcode.Height * _barCodeZoomOut;

                _wtSave.Render(_rectBarcode, translate);
                _wtSave.Invalidate();

                // Restored afterwards so the on-screen overlay keeps its shrunken size.
                _rectBarcode.Width = _rectBarcode.Width / _barCodeZoomOut;
                _rectBarcode.Height = _rectBarcode.Height / _barCodeZoomOut;

            }
            else
            {
                // Without a photo, the saved image is the barcode rectangle alone at its generated
                // size.
                _wtSave = new WriteableBitmap(_rectBarcode, null);
                _wtSave.Invalidate();
            }
            


        }
        #endregion
    }
}
