/*
 * Window that encrypts a typed user name and password with Crypter.Encrypt and can open the
 * configuration viewer.
 */
using System.Windows;
using System.Windows.Controls;

namespace SubversionNotify.Utility
{
    /// <summary>
    /// Interaction logic for EncryptionWindow.xaml
    /// </summary>
    public partial class EncryptionWindow : Window
    {
        public EncryptionWindow()
        {
            InitializeComponent();

        }

        private void btnEncrypt_Click(object sender, RoutedEventArgs e)
        {
            // Name and password are encrypted separately, each result going to its matching box.
            txtCryptName.Text = Crypter.Encrypt(txtPlainName.Text);
            txtCryptPass.Text = Crypter.Encrypt(txtPlainPass.Text);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens another non-modal viewer that rereads the configuration file.
            new ConfigurationHelper().Show();
        }
    }
}
