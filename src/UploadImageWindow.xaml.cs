/*
 * A child window that starts an upload as soon as it is constructed. It reads the whole JPEG
 * stream and POSTs it as base64 text to the portal's upload address, with the account and the file
 * name qrwritermaker{iRandom}.jpg in the query. txtResult then shows success only when the request
 * had no error and the reply is exactly "success".
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace QRWriterMaker
{
    public partial class UploadImageWindow : ChildWindow
    {
        #region  初始化函数
        /// <summary>
        /// 把 JPEG 以账号上传到服务器
        /// </summary>
        /// <param name="iRandom">用于文件名的数字</param>
        /// <param name="imageStream">JPEG 数据</param>
        public UploadImageWindow(int iRandom, Stream imageStream, string strUserName, string strPassword)
        {
            InitializeComponent();

            // The read starts at the stream's current position but asks for Length bytes, so the
            // position must be 0 or ReadExactly throws EndOfStreamException.
            byte[] imageData = new byte[imageStream.Length];
            imageStream.ReadExactly(imageData, 0, imageData.Length);

            string strMid = string.Format("?username={0}&password={1}&filename=qrwritermaker{2}.jpg", Uri.EscapeDataString(strUserName), Uri.EscapeDataString(strPassword), iRandom);

            WebClient webClient = new WebClient();
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
            // Given iRandom 42, the server receives filename=qrwritermaker42.jpg; the body is the
            // base64 text, not raw bytes.
            webClient.UploadStringAsync(new Uri("http://portal.sample-vendor.example/social-galleries/index.php/upload/" + strMid, UriKind.Absolute), "POST", Convert.ToBase64String(imageData));
        }
        #endregion

        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Error is tested first because reading Result after a failed request throws; the &&
            // short-circuits before that can happen.
            if (e.Error == null && e.Result == "success")
                this.txtResult.Text = "The image is uploaded.";
            else
                this.txtResult.Text = "Upload failed.";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
