namespace QRWriterMaker
{
    // 界面上用到的字符串
    public class ResourcesStrings
    {
        // 版本号 (MainPage 去掉最后一个字符后加上序号)
        public string strVersion = "Version:";
        // 保存时需要登录的提示
        public string strLoginTips = "Please sign in to save the image. Click here to sign up or log in.";
    }
}
