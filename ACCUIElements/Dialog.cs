using System;
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// The program's modal dialogs. Each kind has an arg that gives its title, content and
    /// buttons; Box._Show shows it over the main window and returns the MessageBoxResult of the
    /// button clicked, as int (None when the dialog was closed otherwise).
    /// </summary>
    public static class Dialog
    {
        public enum Type
        {
            DialogType_S,
            DialogType_B_oneBtn,
            DialogType_C
        }

        public static class Box
        {
            public static int _Show(Type type, object arg)
            {
                DialogWindow window = ((DialogArg)arg).Build();
                window.ShowDialog();
                return (int)window.Result;
            }
        }
    }

    /// <summary>What a dialog shows: its title, content (a text or a control), icon and button.</summary>
    public abstract class DialogArg
    {
        private readonly string _title, _icon, _button;
        private readonly object _content;
        private readonly MessageBoxResult _buttonResult;

        protected DialogArg(string title, object content, string icon, string button, MessageBoxResult buttonResult)
        {
            _title = title;
            _content = content;
            _icon = icon;
            _button = button;
            _buttonResult = buttonResult;
        }

        internal DialogWindow Build()
        {
            return new DialogWindow(_title, _content, _icon, _button, _buttonResult);
        }
    }

    /// <summary>A message with one button.</summary>
    public static class DialogType_S
    {
        public static readonly Dialog.Type Id = Dialog.Type.DialogType_S;

        public class arg : DialogArg
        {
            public arg(string title, string content, string button)
                : base(title, content, null, button, MessageBoxResult.OK)
            {
            }
        }
    }

    /// <summary>A message with an icon.</summary>
    public static class DialogType_B
    {
        public enum img
        {
            info,
            warning,
            error
        }
    }

    /// <summary>A message with an icon ("info", "warning" or "error") and one button.</summary>
    public static class DialogType_B_oneBtn
    {
        public static readonly Dialog.Type Id = Dialog.Type.DialogType_B_oneBtn;

        public class arg : DialogArg
        {
            public arg(string title, string content, string icon, string button)
                : base(title, content, icon, button, MessageBoxResult.OK)
            {
            }

            public arg(string title, string content, DialogType_B.img icon, string button)
                : this(title, content, icon.ToString(), button)
            {
            }
        }
    }

    /// <summary>The caller's control with an OK button; closing the dialog otherwise is not OK.</summary>
    public static class DialogType_C
    {
        public static readonly Dialog.Type Id = Dialog.Type.DialogType_C;

        public class arg : DialogArg
        {
            public arg(string title, UIElement content, string button)
                : base(title, content, null, button, MessageBoxResult.OK)
            {
            }
        }
    }

    /// <summary>
    /// A progress dialog: the caller's control with a cancel button. ShowDlg blocks until the
    /// dialog closes, by the button or by Close from any thread.
    /// </summary>
    public class DialogType_A2
    {
        private DialogWindow _window;

        public class arg : DialogArg
        {
            public arg(string title, UIElement content, string button)
                : base(title, content, null, button, MessageBoxResult.Cancel)
            {
            }
        }

        public void ShowDlg(arg dialogArg)
        {
            _window = dialogArg.Build();
            _window.ShowDialog();
        }

        /// <summary>The MessageBoxResult of the button clicked as int, or -1 when none was.</summary>
        public int getClickValue()
        {
            return _window == null || _window.Result == MessageBoxResult.None ? -1 : (int)_window.Result;
        }

        public void Close()
        {
            _window?.Dispatcher.Invoke(new Action(_window.Close));
        }
    }

    /// <summary>The window of every dialog kind: a title, an optional icon, the content and one button.</summary>
    internal class DialogWindow : Window
    {
        public MessageBoxResult Result = MessageBoxResult.None;

        public DialogWindow(string title, object content, string icon, string button, MessageBoxResult buttonResult)
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 480;
            ShowInTaskbar = false;
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            StackPanel root = new StackPanel { Margin = new Thickness(16) };
            root.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
            DockPanel body = new DockPanel();
            if (!string.IsNullOrEmpty(icon))
            {
                TextBlock glyph = new TextBlock { Text = icon == "info" ? "i" : "!", FontSize = 24, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 12, 0) };
                DockPanel.SetDock(glyph, Dock.Left);
                body.Children.Add(glyph);
            }
            body.Children.Add(content as UIElement ?? new TextBlock { Text = content as string, TextWrapping = TextWrapping.Wrap });
            root.Children.Add(body);
            Button ok = new Button { Content = button, MinWidth = 80, Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            ok.Click += (s, e) =>
            {
                Result = buttonResult;
                Close();
            };
            root.Children.Add(ok);
            Content = root;
        }
    }
}
