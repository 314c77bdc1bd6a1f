using System.Windows;

namespace BelsaRen
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // 先有窗口, 视图模型才能挂上窗口的 Closing
            DataContext = new MainWindowViewModel(this);
        }
    }
}
