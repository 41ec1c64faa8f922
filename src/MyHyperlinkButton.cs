using System.Windows.Controls;

namespace QRWriterMaker
{
    // 在代码中模拟单击的超链接按钮
    public class MyHyperlinkButton : HyperlinkButton
    {
        // 与单击相同: 在 TargetName 中打开 NavigateUri
        public void ClickMe()
        {
            base.OnClick();
        }
    }
}
