using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace ConsoleWindow
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // Labels are filled once at construction and not refreshed when the window is shown
            // again.
            this.lblVer.Text = NorneTia.Const.SystemVersion;
            this.lblCopyright.Text = NorneTia.Const.Copyright;
            this.Closing += OnClosing;
            this.Deactivated += OnDeactivated;
        }
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Closing is always cancelled, so this instance can be shown again.
            this.Visibility = Visibility.Hidden;
            // ダイアログを閉じないキャンセル
            e.Cancel = true;
        }
        private void OnDeactivated(object sender, EventArgs e)
        {
            // Losing focus hides the window as well.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
