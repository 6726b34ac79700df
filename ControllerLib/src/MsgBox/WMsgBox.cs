/*
 * Builds a message window in code: fixed width, not resizable, always on top, centered, with
 * height following the wrapped text and one OK button that closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControllerLib.MsgBox
{
    /// <summary>
    /// 提示框：标题、内容和一个确定按钮（模态时以 ShowDialog 打开）
    /// </summary>
    public class WMsgBox : Window
    {
        public WMsgBox(string Title, string Content)
        {
            this.Title = Title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;

            // IsDefault makes Enter trigger this button, whose only action is closing the window.
            Button btnOK = new Button { Content = "确定", Width = 90, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Center, IsDefault = true };
            btnOK.Click += (s, e) => Close();
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Content, TextWrapping = TextWrapping.Wrap, FontSize = 16, Margin = new Thickness(20) });
            panel.Children.Add(btnOK);
            this.Content = panel;
        }
    }
}
