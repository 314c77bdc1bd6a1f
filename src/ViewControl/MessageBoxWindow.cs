using System.Drawing;
using App.Throttling;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace BelsaRen.ViewControl
{
    /// <summary>
    /// MessageBoxEx 显示的对话框: 图标, 内容和按钮
    /// </summary>
    public class MessageBoxWindow : Window
    {
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        private MessageBoxWindow(string title, string content, MessageBoxImage image)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MaxWidth = 480;

            var body = new DockPanel { Margin = new Thickness(16) };
            var icon = GetIcon(image);
            if (icon != null)
            {
                var iconImage = new System.Windows.Controls.Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top,
                    Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()) };
                DockPanel.SetDock(iconImage, Dock.Left);
                body.Children.Add(iconImage);
            }
            DockPanel.SetDock(_buttons, Dock.Bottom);
            body.Children.Add(_buttons);
            body.Children.Add(new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            Content = body;
        }

        public static MessageBoxWindow GetAlert(string title, string content, MessageBoxImage image)
        {
            var window = new MessageBoxWindow(title, content, image);
            window.AddButton("OK", MessageBoxResult.OK, true);
            return window;
        }

        public static MessageBoxWindow GetConfirm(string title, string content, MessageBoxImage image)
        {
            var window = new MessageBoxWindow(title, content, image);
            window.AddButton(LocaleInfo.IsChinese ? "是" : "Yes", MessageBoxResult.Yes, true);
            window.AddButton(LocaleInfo.IsChinese ? "否" : "No", MessageBoxResult.No, false);
            return window;
        }

        private void AddButton(string text, MessageBoxResult result, bool isDefault)
        {
            var button = new Button { Content = text, MinWidth = 72, Margin = new Thickness(8, 0, 0, 0), IsDefault = isDefault };
            button.Click += delegate
            {
                Result = result;
                Close();
            };
            _buttons.Children.Add(button);
        }

        private static Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error: return SystemIcons.Error;
                case MessageBoxImage.Question: return SystemIcons.Question;
                case MessageBoxImage.Warning: return SystemIcons.Warning;
                case MessageBoxImage.Information: return SystemIcons.Information;
                default: return null;
            }
        }
    }
}
