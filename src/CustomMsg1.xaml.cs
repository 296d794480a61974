using System.Windows;

namespace ControlPro
{
    /// <summary>
    /// A small modal message window over the main window or the splash.
    /// </summary>
    public partial class CustomMsg1 : Window
    {
        public CustomMsg1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the text with one button; true when it is pressed, false when the window is
        /// closed.
        /// </summary>
        public static bool Show1(string text, string okText, Window owner)
        {
            return Show(text, null, okText, owner);
        }

        /// <summary>
        /// Shows the text with a no and a yes button; true for yes, false for no or a closed
        /// window. With noText null only the yes button shows.
        /// </summary>
        public static bool Show(string text, string noText, string yesText, Window owner)
        {
            CustomMsg1 message = new CustomMsg1();
            message.txtMessage.Text = text;
            message.btnYes.Content = yesText;
            if (noText == null)
                message.btnNo.Visibility = Visibility.Collapsed;
            else
                message.btnNo.Content = noText;
            // A window can own the message only once it is shown; the main window's constructor
            // shows messages before then.
            if (owner != null && owner.IsVisible)
                message.Owner = owner;
            else
                message.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return message.ShowDialog() == true;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
