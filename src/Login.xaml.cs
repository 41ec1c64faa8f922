/*
 * A login dialog that sends the name and password to the portal's login2 address. When the reply
 * body is exactly "success", it saves the account to Data.txt in isolated storage and closes with
 * DialogResult true. Empty fields, network errors and any other reply all go through ShowMessage.
 * ShowMessage closes the window with DialogResult false, leaves the text in strValue, sets
 * _bIsNeedResetLogin and raises MessageBoxChange for the subscriber to act on.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace QRWriterMaker
{
    public partial class Login : ChildWindow
    {
        #region Member
        // 通知主页面显示消息
        public event EventHandler<EventArgs> MessageBoxChange;
        // 消息关闭后需要重新登录
        public bool _bIsNeedResetLogin = false;
        // 要显示的消息
        public string strValue = "";
        #endregion

        #region  初始化函数
        public Login()
        {
            InitializeComponent();
        }
        #endregion

        #region 登录
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty string is rejected here; a name made of spaces is still sent to the
            // server.
            if (this.txtUserName.Text == "")
            {
                ShowMessage("Please enter the user name.");
                return;
            }
            if (this.txtPassword.Password == "")
            {
                ShowMessage("Please enter the password.");
                return;
            }

            // 与 MainPage.Connect 一样, 由服务器验证账号
            string strMid = string.Format("?username={0}&password={1}", Uri.EscapeDataString(this.txtUserName.Text), Uri.EscapeDataString(this.txtPassword.Password));

            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            // The query is appended after the trailing slash, giving
            // .../login2/?username=...&password=.... Escaping keeps an & or = inside a value from
            // splitting the query, e.g. a password a&b is sent as a%26b.
            webClient.OpenReadAsync(new Uri("http://portal.sample-vendor.example/social-galleries/index.php/login2/" + strMid, UriKind.Absolute));
        }

        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            string strmsg = "";
            // On a network error strmsg stays empty, so the failure is reported exactly like a
            // wrong password.
            if (e.Error == null)
                using (StreamReader reader = new StreamReader(e.Result))
                    strmsg = reader.ReadToEnd();

            // The match is exact, so a reply with extra whitespace or a newline counts as a
            // failure.
            if (strmsg != "success")
            {
                ShowMessage("Login failed: wrong user name or password.");
                return;
            }

            // 保存账号, 格式与 MainPage.Loading() 读取的相同
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream("Data.txt", FileMode.Create, isoFile)))
            {
                // FileMode.Create replaces any earlier file, so only the latest successful account
                // is kept, in the UserName=...;Password=...; form.
                sw.Write("UserName={0};Password={1};", this.txtUserName.Text, this.txtPassword.Password);
            }

            this.DialogResult = true;
        }

        // 关闭窗体, 由主页面显示消息, 消息关闭后再次登录
        private void ShowMessage(string strMessage)
        {
            // These fields are set before DialogResult because setting DialogResult closes the
            // window and raises Closed, and a Closed handler may read them.
            strValue = strMessage;
            _bIsNeedResetLogin = true;
            this.DialogResult = false;

            // The event is raised after the window has closed; with no subscriber, the message
            // goes nowhere.
            if (MessageBoxChange != null)
                MessageBoxChange(this, new EventArgs());
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
