using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace TitleBlock
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            versionLabel.Content = string.Format("Title Block - {0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        /// <summary>
        /// The window has no system title bar, so dragging the header moves the window; DragMove
        /// requires the left mouse button to be down, so other buttons are ignored.
        /// </summary>
        private void CustomWindowHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
