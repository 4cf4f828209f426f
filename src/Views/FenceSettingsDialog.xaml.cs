/*
 * Edits one fence's appearance live. Each control writes straight into the fence's FenceData and
 * then calls RefreshAll on its window, so there is no separate apply step and Close simply closes
 * the dialog. The constructor copies the data into the controls under a loading flag that keeps
 * the change handlers from writing back during setup. Reset uses the same flag so that all its
 * writes end in a single refresh. Colour buttons are generated from a fixed key list, and each
 * preset string is both parsed to paint its button and stored as the fence colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenceLite.Models;

namespace FenceLite.Views
{
    public partial class FenceSettingsDialog : Window
    {
        private readonly FenceWindow _fence;
        private readonly FenceData _data;
        /// <summary>
        /// True while code fills the controls. Setting slider values and text raises the same
        /// change events as a user edit, and the handlers must not write back at those times.
        /// </summary>
        private bool _loading = true;

        /// <summary>
        /// Keys for FenceWindow.ColorPreset paired with button labels; the array order sets the
        /// button order in the panel.
        /// </summary>
        private static readonly (string Key, string Name)[] Swatches = new[]
        {
            ("dark", "다크"), ("blue", "블루"), ("green", "그린"), ("purple", "퍼플"),
            ("gray", "그레이"), ("red", "레드"), ("teal", "틸"), ("indigo", "인디고"),
        };

        public FenceSettingsDialog(FenceWindow fence)
        {
            _fence = fence;
            _data = fence.Data;
            InitializeComponent();

            TitleBox.Text = _data.Title;
            OpacitySlider.Value = _data.Opacity;
            IconSizeSlider.Value = _data.IconSize;
            ShowTitleCheck.IsChecked = _data.ShowTitleBar;
            ShowLabelsCheck.IsChecked = _data.ShowLabels;
            ShowBorderCheck.IsChecked = _data.ShowBorder;
            UpdateValueLabels();
            BuildSwatches();
            _loading = false;
        }

        private void BuildSwatches()
        {
            foreach (var (key, name) in Swatches)
            {
                // The preset is a colour string that is parsed here only to paint the button;
                // Swatch_Click stores the string itself.
                var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(FenceWindow.ColorPreset(key));
                var btn = new Button
                {
                    Content = name,
                    Tag = key,
                    Width = 64,
                    Height = 30,
                    Margin = new Thickness(0, 0, 6, 6),
                    Foreground = Brushes.White,
                    Background = new SolidColorBrush(color),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 255, 255, 255))
                };
                btn.Click += Swatch_Click;
                SwatchPanel.Children.Add(btn);
            }
        }

        private void Swatch_Click(object sender, RoutedEventArgs e)
        {
            // The key travels in the button's Tag. This handler has no loading check because the
            // buttons can only be clicked after construction.
            if (sender is Button b && b.Tag is string key)
            {
                _data.Color = FenceWindow.ColorPreset(key);
                _fence.RefreshAll();
            }
        }

        private void TitleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_loading) return;
            _data.Title = TitleBox.Text;
            _fence.RefreshAll();
        }

        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Labels update even while loading, so they show the initial values.
            UpdateValueLabels();
            if (_loading) return;
            _data.Opacity = OpacitySlider.Value;
            _fence.RefreshAll();
        }

        private void IconSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateValueLabels();
            if (_loading) return;
            // The slider value is rounded to whole pixels; for example, 15.6 becomes 16.
            _data.IconSize = (int)Math.Round(IconSizeSlider.Value);
            _fence.RefreshAll();
        }

        private void ShowTitleCheck_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            _data.ShowTitleBar = ShowTitleCheck.IsChecked == true;
            _fence.RefreshAll();
        }

        private void ShowLabelsCheck_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            _data.ShowLabels = ShowLabelsCheck.IsChecked == true;
            _fence.RefreshAll();
        }

        private void ShowBorderCheck_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            _data.ShowBorder = ShowBorderCheck.IsChecked == true;
            _fence.RefreshAll();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Suppresses the slider and checkbox handlers so the defaults are written once and
            // refreshed once at the end; the title is left unchanged.
            _loading = true;
            _data.Color = FenceWindow.ColorPreset("dark");
            _data.Opacity = 0.90;
            _data.IconSize = 16;
            _data.ShowTitleBar = true;
            _data.ShowLabels = true;
            _data.ShowBorder = false;
            OpacitySlider.Value = _data.Opacity;
            IconSizeSlider.Value = _data.IconSize;
            ShowTitleCheck.IsChecked = true;
            ShowLabelsCheck.IsChecked = true;
            ShowBorderCheck.IsChecked = false;
            UpdateValueLabels();
            _loading = false;
            _fence.RefreshAll();
        }

        private void UpdateValueLabels()
        {
            // Opacity is stored as a fraction, so 0.90 displays as 90%.
            OpacityValue.Text = $"{OpacitySlider.Value * 100:0}%";
            IconSizeValue.Text = $"{IconSizeSlider.Value:0}px";
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
