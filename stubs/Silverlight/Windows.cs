// 替身: Silverlight 运行时 System.Windows 的简单替身 (只有程序调用的成员), 以及宿主 (浏览器插件) 一侧的入口 Host
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public class StartupEventArgs : EventArgs { }
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }
    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }
    public struct Size
    {
        public double Width, Height;
    }
    public struct Point
    {
        public double X, Y;
        public Point(double x, double y) { X = x; Y = y; }
    }
    public enum Visibility { Visible, Collapsed }

    public class DependencyProperty
    {
        internal object DefaultValue;
    }

    public class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out object value) ? value : dp.DefaultValue;
        public void SetValue(DependencyProperty dp, object value) { _values[dp] = value; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
        public event MouseEventHandler MouseMove, MouseEnter, MouseLeave;
        /// <summary>
        /// This always succeeds and release does nothing, unlike Silverlight, where capture can be
        /// refused and a captured element receives later mouse events; here, events reach only the
        /// element the host names.
        /// </summary>
        public bool CaptureMouse() => true;
        public void ReleaseMouseCapture() { }

        internal void RaiseMouse(string strEvent, Point position)
        {
            MouseButtonEventArgs e = new MouseButtonEventArgs { Position = position };
            MulticastDelegate handler = strEvent switch { "Down" => MouseLeftButtonDown, "Up" => MouseLeftButtonUp, "Move" => MouseMove, "Enter" => MouseEnter, _ => MouseLeave };
            handler?.DynamicInvoke(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Cursor Cursor { get; set; }
        public event RoutedEventHandler Loaded;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        // 在自身与子孙元素中按名称查找
        public object FindName(string strName)
        {
            if (Name == strName)
                return this;
            return Children().Select(child => child.FindName(strName)).FirstOrDefault(found => found != null);
        }

        private IEnumerable<FrameworkElement> Children() =>
            (this is Panel panel ? (IEnumerable<object>)panel.Children : new[] { this is Border border ? border.Child : (this as ContentControl)?.Content }).OfType<FrameworkElement>();

        // 宿主没有布局: 给出的大小交给自身与所有子孙元素
        internal void RaiseSizeChanged(Size size)
        {
            SizeChanged?.Invoke(this, new SizeChangedEventArgs { NewSize = size });
            foreach (FrameworkElement child in Children().ToList())
                child.RaiseSizeChanged(size);
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;

        public Application() { Current = this; }

        internal void RaiseStartup() => Startup?.Invoke(this, new StartupEventArgs());

        // 读取嵌入程序集的 .xaml, 创建元素, 设置替身具有的属性, 把事件连到代码中同名的方法
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string strPath = resourceLocator.OriginalString;
            using Stream stream = component.GetType().Assembly.GetManifestResourceStream(strPath.Substring(strPath.IndexOf("component/") + 10));
            Load(component, XElement.Load(stream), component);
        }

        private static void Load(object element, XElement xml, object component)
        {
            foreach (XAttribute attribute in xml.Attributes())
            {
                string strName = attribute.Name.LocalName;
                // Unlike Silverlight's XAML parser, attached properties such as Grid.Row are
                // skipped here, as are x: attributes other than Name. Child tags with a dot, which
                // are property elements, are also skipped, so none of these has any effect.
                if (attribute.IsNamespaceDeclaration || strName.Contains('.') || (attribute.Name.Namespace != XNamespace.None && strName != "Name"))
                    continue;
                EventInfo eventInfo = element.GetType().GetEvent(strName);
                PropertyInfo property = element.GetType().GetProperty(strName);
                if (eventInfo != null)
                    eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, attribute.Value));
                else if (property != null && property.CanWrite)
                    property.SetValue(element, ConvertValue(attribute.Value, property.PropertyType));
            }
            foreach (XElement xmlChild in xml.Elements().Where(x => !x.Name.LocalName.Contains('.')))
            {
                // Tags are matched only by short name against UIElement types in the stub
                // assembly, so a tag for any other type makes First throw; Silverlight resolves it
                // through its XAML namespaces.
                Type type = typeof(Application).Assembly.GetTypes().First(t => t.Name == xmlChild.Name.LocalName && typeof(UIElement).IsAssignableFrom(t));
                UIElement child = (UIElement)Activator.CreateInstance(type);
                Load(child, xmlChild, component);
                if (element is Panel panel)
                    panel.Children.Add(child);
                else if (element is Border border)
                    border.Child = child;
                else
                    ((ContentControl)element).Content = child;
            }
        }

        private static object ConvertValue(string strValue, Type type)
        {
            if (type == typeof(Brush) && strValue.StartsWith("#"))
            {
                // A six-digit #RRGGBB gives alpha 0 here, e.g. #FF0000 is transparent red, while
                // Silverlight treats it as opaque.
                uint argb = Convert.ToUInt32(strValue.Substring(1), 16);
                return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            if (type == typeof(Brush))
                return new SolidColorBrush((Color)typeof(Colors).GetProperty(strValue).GetValue(null));
            if (type.IsEnum)
                return Enum.Parse(type, strValue);
            if (type == typeof(Uri))
                return new Uri(strValue, UriKind.RelativeOrAbsolute);
            return type == typeof(object) ? strValue : Convert.ChangeType(strValue, type, CultureInfo.InvariantCulture);
        }
    }

    // 宿主 (浏览器插件) 一侧: 启动程序和测试通过它充当插件与用户.
    // 程序的代码在调用者的线程上运行, 这个线程就是 UI 线程: WebClient 与 DispatcherTimer 的回调回到它上面.
    public static class Host
    {
        private class UIThreadContext : SynchronizationContext
        {
            internal BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            internal int iPending;
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref iPending);
            public override void OperationCompleted() => Interlocked.Decrement(ref iPending);
            public override SynchronizationContext CreateCopy() => this;
        }

        private static UIThreadContext _context = new UIThreadContext();
        // 显示中的子窗体
        public static List<ChildWindow> Windows { get; } = new List<ChildWindow>();
        // 超链接打开的页面与目标窗口
        public static List<(Uri Uri, string TargetName)> Navigations { get; } = new List<(Uri, string)>();
        // 下一个文件对话框的回答: 文件路径, null 为取消
        public static Queue<string> FileAnswers { get; } = new Queue<string>();

        public static void Start(Application app, double dWidth, double dHeight)
        {
            Windows.Clear();
            Navigations.Clear();
            FileAnswers.Clear();
            Do(() =>
            {
                app.RaiseStartup();
                FrameworkElement root = (FrameworkElement)app.RootVisual;
                root.RaiseSizeChanged(new Size { Width = dWidth, Height = dHeight });
                root.RaiseLoaded();
            });
        }

        // 在 UI 线程上做一件事, 再等到网络请求与排队的工作都完成
        public static void Do(Action action)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            action();
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (_context.Queue.Count > 0 || _context.iPending > 0)
            {
                if (_context.Queue.TryTake(out Action work, 10))
                    work();
                else if (DateTime.Now > deadline)
                    throw new TimeoutException("The page is not idle.");
            }
        }

        public static void Click(Controls.Primitives.ButtonBase button) => Do(button.PerformClick);

        // 鼠标事件: "Down", "Up", "Move", "Enter", "Leave"
        public static void Mouse(UIElement element, string strEvent, double x, double y) => Do(() => element.RaiseMouse(strEvent, new Point(x, y)));

        internal static string NextFileAnswer() => FileAnswers.Count > 0 ? FileAnswers.Dequeue() : null;

        internal static void Post(Action action) => _context.Post(_ => action(), null);
    }
}
