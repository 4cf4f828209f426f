using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FenceLite.Interop;
using FenceLite.Models;
using FenceLite.Services;

namespace FenceLite.Views
{
    public partial class FenceWindow : Window
    {
        private static readonly Dictionary<string, string> Presets = new Dictionary<string, string>
        {
            ["dark"] = "#202020", ["blue"] = "#1E3A5F", ["green"] = "#1F4D2E", ["purple"] = "#3F2556",
            ["gray"] = "#4A4A4A", ["red"] = "#5E2020", ["teal"] = "#14504C", ["indigo"] = "#2C2A6E",
        };

        private readonly FenceManager _manager;
        private readonly ContextMenu _menu;

        public FenceData Data { get; }

        public FenceWindow(FenceManager manager, FenceData data)
        {
            _manager = manager;
            Data = data;
            InitializeComponent();

            _menu = new ContextMenu();
            _menu.Items.Add(MenuItem("정리함 설정...", () => new FenceSettingsDialog(this) { Owner = this }.ShowDialog()));
            _menu.Items.Add(MenuItem("정리함 삭제", () =>
            {
                if (MessageBox.Show($"'{Data.Title}' 정리함을 삭제할까요?\n담긴 파일은 지워지지 않습니다.", "FenceLite",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    _manager.DeleteFence(this);
            }));

            Left = data.Left;
            Top = data.Top;
            Width = data.Width;
            RefreshAll();
        }

        /// <summary>설정 창의 색상 키에 해당하는 색 문자열 (정리함이 저장하고 그리는 값)</summary>
        public static string ColorPreset(string key) => Presets[key];

        /// <summary>Data의 모든 값을 창에 반영하고 저장을 예약</summary>
        public void RefreshAll()
        {
            Title = Data.Title;
            TitleText.Text = Data.Title;
            // 투명도는 배경에만 적용해 아이콘과 이름은 항상 보이게 함
            Frame.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Data.Color)) { Opacity = Data.Opacity };
            Frame.BorderThickness = new Thickness(Data.ShowBorder ? 1 : 0);

            // 제목줄을 숨기면 메뉴를 빈 곳에서 열어 다시 켤 수 있게 함
            TitleBar.Visibility = Data.ShowTitleBar ? Visibility.Visible : Visibility.Collapsed;
            TitleBar.ContextMenu = Data.ShowTitleBar ? _menu : null;
            Body.ContextMenu = Data.ShowTitleBar ? null : _menu;

            bool rolled = Data.RolledUp && Data.ShowTitleBar;
            Body.Visibility = rolled ? Visibility.Collapsed : Visibility.Visible;
            Height = rolled ? TitleBar.Height : Data.Height;
            Grip.Visibility = _manager.Locked ? Visibility.Collapsed : Visibility.Visible;

            BuildItems();
            _manager.SaveSoon();
        }

        // ---------------- 이동 / 크기 / 말아올리기 ----------------

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Data.RolledUp = !Data.RolledUp;
                RefreshAll();
            }
            else if (!_manager.Locked)
            {
                DragMove();
                Data.Left = Left;
                Data.Top = Top;
                _manager.SaveSoon();
            }
        }

        private void Grip_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_manager.Locked) return;
            Width = Math.Max(MinWidth, Width + e.HorizontalChange);
            Height = Math.Max(60, Height + e.VerticalChange);
            Data.Width = Width;
            Data.Height = Height;
            _manager.SaveSoon();
        }

        // ---------------- 항목 ----------------

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] paths)) return;
            foreach (var path in paths)
            {
                if (!Data.Items.Contains(path, StringComparer.OrdinalIgnoreCase)) Data.Items.Add(path);
            }
            RefreshAll();
        }

        private void BuildItems()
        {
            ItemsPanel.Children.Clear();
            foreach (var path in Data.Items)
            {
                var item = new StackPanel { Width = Math.Max(Data.IconSize + 16, 76), Margin = new Thickness(2), Background = Brushes.Transparent, ToolTip = path };
                item.Children.Add(new Image { Source = ShellIcon(path), Width = Data.IconSize, Height = Data.IconSize, Margin = new Thickness(0, 4, 0, 2) });
                if (Data.ShowLabels)
                    item.Children.Add(new TextBlock { Text = Label(path), TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxHeight = 34, TextTrimming = TextTrimming.CharacterEllipsis });

                item.MouseLeftButtonDown += (s, e) =>
                {
                    if (e.ClickCount == 2) OpenItem(path);
                };
                item.ContextMenu = new ContextMenu();
                item.ContextMenu.Items.Add(MenuItem("정리함에서 빼기", () =>
                {
                    Data.Items.Remove(path);
                    RefreshAll();
                }));
                ItemsPanel.Children.Add(item);
            }
        }

        private static string Label(string path)
        {
            string name = Path.GetFileName(path);
            if (name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) name = Path.GetFileNameWithoutExtension(name);
            return name.Length > 0 ? name : path;
        }

        private static void OpenItem(string path)
        {
            try { Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true }); }
            catch (Exception ex)
            {
                MessageBox.Show($"열 수 없습니다.\n{path}\n\n{ex.Message}", "FenceLite", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private ImageSource ShellIcon(string path)
        {
            var info = new NativeMethods.SHFILEINFO();
            uint flags = NativeMethods.SHGFI_ICON | (Data.IconSize <= 16 ? NativeMethods.SHGFI_SMALLICON : 0);
            NativeMethods.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero) return null;
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally { NativeMethods.DestroyIcon(info.hIcon); }
        }

        private static MenuItem MenuItem(string header, Action action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            return item;
        }
    }
}
