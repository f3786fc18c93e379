using System.Windows;


namespace SuperTicker.Player.ClientApp.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// MainViewModel creates this window on demand when it is first shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
