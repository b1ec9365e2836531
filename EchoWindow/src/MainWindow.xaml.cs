/*
 * Shows a message under a title, both given by the caller; Escape only hides the window, while
 * Destroy shuts down the application from any thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CommonUtil;

namespace EchoWindow
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow(string title, string message)
		{
			InitializeComponent();

			this.PreviewKeyDown += OnPreviewKeyDown;

			Title = title;

			//xaml上では1行しか書けないので
			txtEcho.AppendText(message);
		}

		void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Escape)
			{
				return;
			}

			Visibility = Visibility.Hidden;
		}

		public void Destroy()
		{
			// Calls from other threads are marshalled to the window's thread and wait there until
			// Shutdown has run.
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.Invoke(
					new Action(
						() =>
						{
							Application.Current.Shutdown();
						}
						));

				return;
			}

			Application.Current.Shutdown();
		}
	}
}
