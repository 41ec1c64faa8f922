// 替身: Silverlight 运行时 System.Windows.Controls 的简单替身 (只有程序调用的成员)
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        protected virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
        internal void PerformClick() => OnClick();
    }
}

namespace System.Windows.Controls
{
    public class TextChangedEventArgs : RoutedEventArgs { }
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public class UIElementCollection : List<UIElement> { }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }
    public class Grid : Panel { }
    public class StackPanel : Panel { }
    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty { DefaultValue = 0.0 };
        public static readonly DependencyProperty TopProperty = new DependencyProperty { DefaultValue = 0.0 };
        public static readonly DependencyProperty ZIndexProperty = new DependencyProperty { DefaultValue = 0 };
    }
    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }
    public class Control : FrameworkElement { }
    public class ContentControl : Control
    {
        public object Content { get; set; }
    }
    public class UserControl : ContentControl { }
    public class Button : ButtonBase { }
    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;
        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        // 单击时在 TargetName 中打开 NavigateUri, 由宿主记录
        protected override void OnClick()
        {
            base.OnClick();
            // Nothing is opened, unlike Silverlight, which opens NavigateUri in the TargetName
            // window; a null NavigateUri records nothing.
            if (NavigateUri != null)
                Host.Navigations.Add((NavigateUri, TargetName));
        }
    }
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }
    public class TextBox : Control
    {
        private string _strText = "";
        public bool IsReadOnly { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text
        {
            get => _strText;
            set
            {
                if (_strText == value)
                    return;
                _strText = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
    }
    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }
    public class ComboBox : Control
    {
        private int _iSelectedIndex = -1;
        public List<object> Items { get; } = new List<object>();
        public object SelectedItem => _iSelectedIndex < 0 ? null : Items[_iSelectedIndex];
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public int SelectedIndex
        {
            get => _iSelectedIndex;
            set
            {
                if (_iSelectedIndex == value)
                    return;
                _iSelectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }
    public class Slider : Control
    {
        private double _dValue;
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;
        public double Value
        {
            get => _dValue;
            set
            {
                if (_dValue == value)
                    return;
                _dValue = value;
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }
    }
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }
    // 广告浏览器: 只记下打开的页面
    public class WebBrowser : FrameworkElement
    {
        public Uri Source { get; private set; }
        public void Navigate(Uri source) { Source = source; }
    }
    public class ChildWindow : ContentControl
    {
        private bool? _bDialogResult;
        public event EventHandler Closed;
        public bool? DialogResult
        {
            get => _bDialogResult;
            set
            {
                _bDialogResult = value;
                Close();
            }
        }
        public void Show() { Host.Windows.Add(this); }
        public void Close()
        {
            Host.Windows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
    // 文件对话框: 由宿主回答用户选的文件或取消
    public class OpenFileDialog
    {
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }
        public bool? ShowDialog()
        {
            // When no answer is queued, this counts as a cancel and returns false; Silverlight
            // would wait for the user instead.
            string strPath = Host.NextFileAnswer();
            File = strPath == null ? null : new FileInfo(strPath);
            return File != null;
        }
    }
    public class SaveFileDialog
    {
        private string _strPath;
        public string Filter { get; set; }
        public bool? ShowDialog() => (_strPath = Host.NextFileAnswer()) != null;
        public Stream OpenFile() => System.IO.File.Create(_strPath);
    }
}
