/*
 * The application object: it holds the interface strings, and when the host raises Startup it
 * makes a new MainPage the root visual.
 */
using System;
using System.Windows;

namespace QRWriterMaker
{
    public partial class App : Application
    {
        #region Member
        // 界面上用到的字符串
        public ResourcesStrings _ResourcesStrings = new ResourcesStrings();
        #endregion

        #region  初始化函数
        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
        #endregion
    }
}
