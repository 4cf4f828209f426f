using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenceLite.Interop;

namespace FenceLite.Views
{
    /// <summary>바탕화면에서 오른쪽 드래그하는 동안 보이는 사각형</summary>
    public class RubberBandWindow : Window
    {
        public RubberBandWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            Focusable = false;
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(60, 0, 120, 215)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(200, 0, 120, 215)),
                BorderThickness = new Thickness(1)
            };
        }

        /// <summary>화면 픽셀 좌표로 위치와 크기를 정함</summary>
        public void SetBoundsPx(int x, int y, int w, int h)
        {
            double scale = NativeMethods.SystemScale();
            Left = x / scale;
            Top = y / scale;
            Width = w / scale;
            Height = h / scale;
        }
    }
}
