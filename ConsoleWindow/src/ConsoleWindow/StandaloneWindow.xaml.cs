using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ConsoleWindow
{
    /// <summary>
    /// StandaloneWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class StandaloneWindow : Window
    {
        /// <summary>
        /// Set only when the user confirms with OK; otherwise keeps its default value.
        /// </summary>
        public DateTime ExpireDate { get; private set; }

        public StandaloneWindow(DateTime termDate)
        {
            InitializeComponent();
            this.SetTerm(termDate);
            this.PreviewKeyDown += OnPreviewKeyDown;
        }

        private void SetTerm(DateTime termDate)
        {
            var now = DateTime.Now;
            this.lblStart.Text = now.ToString("yyyy/MM/dd");
            this.lblEnd.Text = termDate.ToString("yyyy/MM/dd");
            // The current time, not midnight, becomes the lower display bound of the calendar.
            this.calDate.DisplayDateStart = now;
            this.calDate.DisplayDateEnd = termDate;
            this.calDate.IsTodayHighlighted = true;
            this.calDate.SelectionMode = CalendarSelectionMode.SingleDate;
        }

        // Escキーでダイアログを閉じる
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape only hides the window; DialogResult is not set and the window stays open.
                this.Visibility = Visibility.Hidden;
            }
        }

        // 終了する
        public void Destroy()
        {
            if (this.Dispatcher.CheckAccess())
            {
                // Shutdown must run on the UI thread, so calls from other threads are marshalled
                // through the dispatcher.
                Application.Current.Shutdown();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.calDate.SelectedDate.HasValue)
            {
                MessageBox.Show("貸出申請をする日付を選択してください", "確認", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Only the date part matters; the start shown is the current day, not a stored value.
            var date = this.calDate.SelectedDate.GetValueOrDefault();

            var start = DateTime.Now.ToString("yyyy/MM/dd");
            var end = date.ToString("yyyy/MM/dd");
            // The user confirms a second time; Cancel leaves the dialog open for another choice.
            var result = MessageBox.Show("選択した日付で貸出申請を行ないますか?\n" + start + " - " + end, "確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result != MessageBoxResult.OK)
                return;

            this.ExpireDate = date;
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
