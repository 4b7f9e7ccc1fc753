/*
 * Shows a sign-in dialog that re-checks a product license. It pre-fills the login from credentials
 * stored in the registry and sends them to the shared authorization service on a worker thread. It
 * closes with DialogResult true once that service reports no error. Prepare, Block and ChangeState
 * share the window's fields: tries caps attempts, isErrorState tracks whether the error row is
 * shown, and the two changed flags decide which typed values replace the stored ones. Only the
 * product constructors set up the service and the user record.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InstGlobal;
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;
using System.Windows.Documents;
using System.Diagnostics;

namespace InstHostWpf.Forms
{
    /// <summary>
    ///     Interaction logic for ReloadLicenseWindow.xaml
    /// </summary>
    public partial class ReloadLicenseWindow : Window
    {
        /// <summary>
        /// Counts login attempts since the last reset; the click handler refuses a fourth, and any
        /// edit to either field sets it back to zero. For example, three failed clicks leave tries
        /// at 3 and further clicks return at once; typing one character makes the next click count
        /// as attempt 1.
        /// </summary>
        private int tries;
        private User user;
        private ProductDescription product;
        private bool isErrorState;
        private AuthorizationService authorizationService;
        /// <summary>
        /// Set once the user focuses or edits a field; only then does the click handler copy that
        /// field into user, so an untouched field keeps the stored login or password hash.
        /// </summary>
        private bool loginChanged;
        private bool passwordChanged;

        public ReloadLicenseWindow()
        {
            InitializeComponent();

            title.Text = LangStrings.CheckProductLicense;
            email.Text = LangStrings.EmailHint;
            password.Text = LangStrings.PasswordHint;
            errorMessage.Text = LangStrings.AuthentificationError;
            buttonText.Content = LangStrings.AuthbuttonText;
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add(LangStrings.HintRestore);

            tries = 0;
        }

        /// <summary>
        /// Sets up the hidden-error layout and the service before Prepare, which needs both product
        /// and authorizationService.
        /// </summary>
        public ReloadLicenseWindow(ProductDescription product) : this()
        {
            this.product = product;

            ChangeState(false);
            authorizationService = AuthorizationService.GetInstance();

            Prepare();
        }

        public ReloadLicenseWindow(ProductDescription product, SplashScreen splash) : this(product)
        {
            if (splash != null)
            {
                // A zero TimeSpan closes the splash screen at once, with no fade.
                splash.Close(new TimeSpan(0, 0, 0));
            }
        }

        private void Prepare(object param = null)
        {
            tries = 0;

            // Runs synchronously on the window's dispatcher, so user and both inputs are filled
            // before Block and the flag reset below run.
            Dispatcher.Invoke(new Action(() =>
            {
                authorizationService.CurrentProductDescription = this.product;

                user = UserAuthInfo.GetAuthInfoFromRegistry(product.Manufacturer, product.Locale, product.Name);
                if (user != null)
                {
                    // A stored record missing either value leaves the inputs untouched but is
                    // still used as user.
                    if (!String.IsNullOrEmpty(user.Login) && !String.IsNullOrEmpty(user.PasswordHash))
                    {
                        ErrCode error;
                        emailLabel.Text = SupportLib.UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out error);
                        // The stored hash is shown as the password; unless the password is edited,
                        // user keeps it and Authorize receives the hash as stored.
                        passwordLabel.Password = user.PasswordHash;
                    }
                }
                else
                {
                    // With no registry record a blank User is used, so the typed values reach it
                    // only through the click handler.
                    user = new User();
                    emailLabel.Text = String.Empty;
                    passwordLabel.Password = String.Empty;
                }
            }));

            Block();

            if (isErrorState)
            {
                ChangeState(false);
            }

            // Cleared after the fields are filled so the prefilled values count as unedited.
            loginChanged = false;
            passwordChanged = false;
        }

        /// <summary>
        /// The default false re-enables the inputs and shows the button caption; true disables them
        /// and swaps the caption for the loading indicator while a request runs.
        /// </summary>
        private void Block(bool isBlocked = false)
        {
            loginButton.IsEnabled = !isBlocked;

            emailLabel.IsEnabled = !isBlocked;
            passwordLabel.IsEnabled = !isBlocked;
            remindLabel.IsEnabled = !isBlocked;

            if (isBlocked)
            {
                buttonText.Visibility = Visibility.Hidden;
                loading.Visibility = Visibility.Visible;
            }
            else
            {
                buttonText.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
            }
        }

        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;

            if (isErrorState == false)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;

                // The error row needs room: in error state the button sits 41 units lower (222 to
                // 263) and the remind label's bottom margin shrinks by the same 41 (108 to 67).
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);

                return;
            }

            errorIcon.Visibility = Visibility.Visible;
            errorMessage.Visibility = Visibility.Visible;

            loginButton.Margin = new Thickness(180, 263, 180, 0);
            remindLabel.Margin = new Thickness(0, 0, 0, 67);

            if (message != null)
            {
                errorMessage.Text = message;
            }
            else
            {
                Logger.Write("Error: Undefined Error in Authorization, message is defaulted");
                errorMessage.Text = LangStrings.AuthentificationError;
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // After three attempts the click is ignored until TextChanged or PasswordChanged
            // resets tries.
            if (tries >= 3)
            {
                return;
            }

            tries++;

            // Inputs stay disabled across the await so their values cannot change mid-request;
            // each failing branch re-enables them, while success closes the dialog.
            Block(true);

            if (passwordChanged)
            {
                user.Password = passwordLabel.Password;
            }

            if (loginChanged)
            {
                user.Login = emailLabel.Text;
            }

            // Stays None unless a service exists to replace it with its own code.
            var error = ErrCode.None;

            if (authorizationService != null)
            {
                Logger.Write("Authorizing user");

                // Authorize runs on a thread-pool thread so the dialog stays responsive; after the
                // await the handler resumes on the UI thread to update controls.
                await Task.Run(new Action(() =>
                {
                    authorizationService.Authorize(user);

                    error = authorizationService.ErrorCode;
                }));
            }

            if (error == ErrCode.None)
            {
                Logger.Write("User authorized");

                ChangeState(false);

                // Setting DialogResult ends ShowDialog with true and closes the window.
                DialogResult = true;
            }
            else if (error == ErrCode.BlockedIp)
            {
                Logger.Write("Error: user ip is blocked");

                // A blocked IP gets its own message; any other code falls to ChangeState's
                // null-message path and its default text.
                ChangeState(true, LangStrings.AuthentificationBlockedError);
                Block();
            }
            else
            {
                Logger.Write("Error: Authorization error - " + error);

                ChangeState(true);
                Block();
            }
        }

        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("User clicked on link to restore password");
                Process.Start(Localization.CurrentUrls.Restore);
            }
            catch (Exception error)
            {
                Logger.Write("Error: Launching the password remind window is failed", error);
            }
        }

        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            // Handles either a TextBox or a PasswordBox sender: the first focus clears the field
            // for a fresh value, and later focuses keep what was typed.
            var emailText = sender as TextBox;
            if (emailText != null)
            {
                if (!loginChanged)
                {
                    emailText.Text = String.Empty;
                }

                loginChanged = true;
            }

            var passwordText = sender as PasswordBox;
            if (passwordText != null)
            {
                if (!passwordChanged)
                {
                    passwordText.Password = String.Empty;
                }

                passwordChanged = true;
            }
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing either field clears the attempt counter and hides a shown error.
            tries = 0;
            loginChanged = true;

            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            passwordChanged = true;

            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
