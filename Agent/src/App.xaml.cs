using System.Windows;
namespace Agent {
	public partial class App : System.Windows.Application {
	}
}
