/*
 * A child window that navigates its own browser to the page shown by one of the main page's two ad
 * browsers, chosen by bIsSecondAd, and closes when its button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QRWriterMaker
{
    public partial class Advertisement : ChildWindow
    {
        #region  初始化函数
        /// <summary>
        /// 广告窗体
        /// </summary>
        /// <param name="bIsSecondAd">false 显示主页面第一个广告浏览器的页面, true 显示第二个</param>
        /// <param name="mainPage">打开广告的主页面</param>
        public Advertisement(bool bIsSecondAd, MainPage mainPage)
        {
            InitializeComponent();

            // The address is read once here, so later changes to the main page's browser are not
            // followed.
            this.webBrowserAd.Navigate(bIsSecondAd ? mainPage.webBrowser2.Source : mainPage.webBrowser1.Source);
        }
        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
