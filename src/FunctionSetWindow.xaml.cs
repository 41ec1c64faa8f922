/*
 * A dialog for output settings. The width box drives the height through the aspect ratio given by
 * the caller. OK copies the quality, custom-size, upload and suffix choices into public fields and
 * sets DialogResult true, which closes the window. Cancel leaves those four fields as they were,
 * but iWidth and iHeight already follow every edit of the width box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QRWriterMaker
{
    public partial class FunctionSetWindow : ChildWindow
    {
        #region Member
        // JPEG 质量 (1-100)
        public int _iJPEGQuality = 100;
        // 是否按自定义大小出图
        public bool _bIsCustomSize = false;
        // 自定义的宽度和高度
        public int iWidth;
        public int iHeight;
        // 是否上传
        public bool _bIsUpload = false;
        // 文件名后缀
        public string _strNameSuffix = "";
        // 出图的宽高比
        private double _fWidthHeightRate;
        #endregion

        #region  初始化函数
        public FunctionSetWindow(double fWidthHeightRate)
        {
            InitializeComponent();

            _fWidthHeightRate = fWidthHeightRate;
        }
        #endregion

        #region 出图设置
        // 高度按宽高比跟随宽度
        private void txtWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that is not a number parses to 0 and gives height 0. With ratio 1.5, width 300
            // gives 200, and 301 also gives 200 because the cast truncates 200.67.
            int.TryParse(this.txtWidth.Text, out iWidth);
            iHeight = (int)(iWidth / _fWidthHeightRate);
            this.txtHeight.Text = iHeight.ToString();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 rounds half to even, so a slider value of 84.5 gives 84 and 85.5
            // gives 86.
            _iJPEGQuality = Convert.ToInt32(this.sliderQuality.Value);
            // IsChecked is bool?, so a null state counts as unchecked.
            _bIsCustomSize = this.chkCustomSize.IsChecked == true;
            _bIsUpload = this.chkUpload.IsChecked == true;
            _strNameSuffix = this.txtNameSuffix.Text;

            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
