/*
 * Modal dialog that asks the user to choose between file system and ProjectWise. The choice is
 * returned from the static Show. The dialog binds to itself, exposing the title, the message and
 * IsPw/IsNotPw to the XAML. Show returns None when the dialog is closed without confirming or when
 * neither radio button is checked.
 */
using System.Windows;
using TitleBlock.Project;
using TitleBlock.ProjectWise;

namespace TitleBlock
{
    /// <summary>
    ///     Interaction logic for qcSelectModeDialog.xaml
    /// </summary>
    public partial class SelectModeDialog : Window
    {
        private bool OptionConfirmed;
        
        private SelectModeDialog(string title, string message)
        {
            DialogTitle = title;
            DialogMessage = message;

            InitializeComponent();
            DataContext = this;
        }

        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }

        /// <summary>
        /// With a valid active project, follows the mode of the stored project path; otherwise true
        /// only when ProjectWise has been initialised.
        /// </summary>
        public bool IsPw
        {
            get
            {
                if (ProjectManagement.IsActiveProjectValid())
                    return ProjectMode.GetFromFileSpec() == ProjectMode.Type.ProjectWise;
                if (ProjectWiseManagement.IsPwInitialized())
                    return true;
                return false;
            }
        }

        public bool IsNotPw => !IsPw;

        public static ProjectMode.Type Show(string title, string message)
        {
            var dialog = new SelectModeDialog(title, message);
            dialog.ShowDialog();

            if (dialog.OptionConfirmed)
            {
                if (dialog.FileSystemRadioButton.IsChecked == true) return ProjectMode.Type.FileSystem;

                if (dialog.ProjectWiseRadioButton.IsChecked == true) return ProjectMode.Type.ProjectWise;
            }

            return ProjectMode.Type.None;
        }

        #region Events

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            OptionConfirmed = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OptionConfirmed = false;
            Close();
        }

        #endregion
    }
}
