/*
 * Signs the user in to get a product licence, both interactively and in silent mode. Prepare fills
 * the fields, either from the silent-mode login or from stored registry credentials. The login
 * button authorises off the UI thread through the shared AuthorizationService, then fetches the
 * licence. On success it moves to the installation page when a licence came back, or to the
 * licence page when only activatable purchases did. A licence error goes to the error page, which
 * offers to try again. A sign-in error is shown on this page. At most three attempts are made
 * before the user edits a field or the page is prepared again.
 */
using InstHostWpf.Containers;
using InstHostWpf.Services;
using InstInterface;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SupportLib;
using InstGlobal.UserAuth;
using InstInterface.Actions;
using System.Diagnostics;
using System.Security.Principal;
using InstHostWpf.Utilities;
using InstHostWpf.Resources;

namespace InstHostWpf.Forms
{
    public partial class LoginPage : Page, IPage
    {
        private PageName id;
        /// <summary>
        /// The shared authorization service, whose CurrentProduct is set to the loaded product when
        /// the page is built.
        /// </summary>
        public AuthorizationService authorizationService;
        private bool isErrorState = false;
        private PageControl control;
        private IProductInstallInstruction product;
        /// <summary>
        /// True while the fields show credentials loaded from the registry. The password box then
        /// holds a stored hash, and the loaded user object is sent as it is rather than rebuilt
        /// from the fields.
        /// </summary>
        private bool dirtyFlag;
        private User user;
        /// <summary>
        /// Counts login attempts. It is reset by Prepare and by any edit of the fields.
        /// </summary>
        private int tries;

        public LoginPage()
        {
            InitializeComponent();
            title.Text = Locale.GetInstance().AuthorizationTitle;
            email.Text = Locale.GetInstance().EMailText;
            password.Text = Locale.GetInstance().PasswordText;
            errorMessage.Text = Locale.GetInstance().AuthorizationErrorUnknown;
            buttonText.Content = Locale.GetInstance().LoginButton;
            RemindLink.Inlines.Clear();
            RemindLink.Inlines.Add(Locale.GetInstance().ForgotLoginPassword);
            dirtyFlag = false;
            tries = 0;
        }

        /// <summary>
        /// If the service or product cannot be loaded, the installer exits with an error. The id
        /// and the normal, error-free layout are still set afterwards.
        /// </summary>
        public LoginPage(PageControl control) : this()
        {
            this.control = control;
            try
            {
                Logger.Write("Загрузка данных об аутентификации продукта");
                if (authorizationService == null)
                {
                    authorizationService = AuthorizationService.GetInstance();
                }
                product = InstructionLoader.GetInstance().product;
                authorizationService.CurrentProduct = product;
            }
            catch (Exception ex)
            {
                Logger.Write("Ошибка загрузки страницы аутентификации", ex);
                this.control.ExitWithError();
            }
            this.id = PageName.LoginPage;
            ChangeState(false);
        }

        /// <summary>
        /// The page asks for background work only in silent mode, so the page queue runs DoWork and
        /// a login happens without a click.
        /// </summary>
        public bool IsWorkNeeded()
        {
            return InstInterface.SilentInstallerService.IsSilentMode;
        }

        public void DoWork()
        {
            // A silent login is not retried once the page is showing an error. The click handler
            // is run on the UI thread because it reads the controls.
            if (InstInterface.SilentInstallerService.IsSilentMode && !isErrorState)
            {
                Dispatcher.Invoke(() => {
                    LoginButton_Click(this, new RoutedEventArgs());
                });
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Once three attempts have been made, further clicks do nothing until tries is reset.
            if (tries < 3)
            {
                tries++;
                Block(true);
                // Both values are read here, on the UI thread, because the background task below
                // must not touch the controls.
                string login = emailLabel.Text;
                string password = passwordLabel.Password;
                ErrCode error = ErrCode.None;
                // If there is no service, error stays None and the code goes on to fetch a
                // licence.
                if (authorizationService != null)
                {
                    Logger.Write("Осуществление отправки данных аутентификации");
                    await Task.Run(() => {
                        // In the clean state, a User is built from the typed text. In the dirty
                        // state, the User loaded by Prepare, which carries the stored hash, is
                        // sent instead.
                        if (!dirtyFlag)
                        {
                            user = new User
                            {
                                Login = login,
                                Password = password
                            };
                        }
                        authorizationService.Authorize(user);
                        error = authorizationService.ErrorCode;
                    });
                }

                if (error == ErrCode.None)
                {
                    ChangeState(false);
                    // GetLicense runs on a worker thread. Its result is read back afterwards from
                    // ErrorCode, ProductLicense and Accessibilities.
                    await Task.Run(() => { return authorizationService.GetLicense(); });
                    try
                    {
                        // The checks go in this order: an error first, then a ready licence, then
                        // purchases that can be activated. The error page's retry returns here, to
                        // the login page.
                        if (authorizationService.ErrorCode != ErrCode.None)
                        {
                            control.ErrorPage(id, new ErrorPageInfo
                            {
                                IsManyMessages = false,
                                IsRepeatable = true,
                                Title = Locale.GetInstance().LicenseErrorTitle,
                                Message = EnumSupport.GetEnumDescription(authorizationService.ErrorCode)
                            });
                        }
                        else if (authorizationService.ProductLicense != null)
                        {
                            control.NextPage(PageName.InstallationPage);
                        }
                        else if (authorizationService.Accessibilities.Count != 0)
                        {
                            control.NextPage(PageName.LicensePage);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("Ошибка загрузки лицензий продукта", ex);
                        control.ErrorPage(id, new ErrorPageInfo
                        {
                            IsRepeatable = true,
                            Message = Locale.GetInstance().LicenseError,
                            Title = Locale.GetInstance().LicenseErrorTitle
                        });
                    }
                }
                else if (error == ErrCode.BlockedIp)
                {
                    Logger.Write("Заблокированный IP адрес");
                    ChangeState(true, Locale.GetInstance().BlockedIp);
                    Block(false);
                }
                else if (error == ErrCode.NoServerConnection)
                {
                    Logger.Write("Ошибка подключения к серверу");
                    ChangeState(true, Locale.GetInstance().NoServerResponse);
                    Block(false);
                }
                else
                {
                    Logger.Write("Ошибка результата аутентификации: " + error.ToString());
                    ChangeState(true);
                    Block(false);
                }
            }
        }

        private void RemindLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Write("Восстановление пароля учетной записи");
                Process.Start(Locale.GetInstance().PasswordTipUrl);
            }
            catch (Exception ex)
            {
                Logger.Write("Ошибка перехода по ссылке на восстановление пароля", ex);
            }
        }

        /// <summary>
        /// The error layout moves the login button down by 41 pixels (from 222 to 263) and the
        /// remind label up by 41 (from 108 to 67), making room for the error line. The clean layout
        /// restores both.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null)
        {
            this.isErrorState = isErrorState;
            if (!isErrorState)
            {
                errorIcon.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
                loginButton.Margin = new Thickness(180, 222, 180, 0);
                remindLabel.Margin = new Thickness(0, 0, 0, 108);
            }
            else
            {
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
                    Logger.Write("Неизвестная ошибка");
                    errorMessage.Text = Locale.GetInstance().AuthorizationErrorUnknown;
                }
            }
        }

        /// <summary>
        /// While the controls are blocked, the button text is swapped for a loading indicator and
        /// every input is disabled, so nothing can change during a request.
        /// </summary>
        private void Block(bool isBlocked)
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

        /// <summary>
        /// When the email field gets focus while it still holds stored credentials, both fields are
        /// cleared. This stops a stored hash from being mixed with newly typed text.
        /// </summary>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e)
        {
            if (dirtyFlag)
            {
                dirtyFlag = false;
                emailLabel.Text = string.Empty;
                passwordLabel.Password = string.Empty;
            }
        }

        public void Pause()
        {
            
        }

        public void Continue()
        {
            
        }

        /// <summary>
        /// This may be called off the UI thread, so the controls are filled inside
        /// Dispatcher.Invoke.
        /// </summary>
        public void Prepare(object param = null)
        {
            tries = 0;
            dirtyFlag = false;
            Dispatcher.Invoke(() =>
            {
                // A login given for a silent installation takes precedence over credentials stored
                // in the registry.
                if (!String.IsNullOrEmpty(InstInterface.SilentInstallerService.InputLogin))
                {
                    emailLabel.Text = InstInterface.SilentInstallerService.InputLogin;
                    passwordLabel.Password = InstInterface.SilentInstallerService.InputPassword;
                    dirtyFlag = false;
                }
                else
                {
                    user = InstGlobal.UserAuthInfo.GetAuthInfoFromRegistry(product.ProductDescription.Manufacturer, product.ProductDescription.Locale, product.ProductDescription.Name);
                    if (user != null)
                    {
                        if (!String.IsNullOrEmpty(user.Login) && !String.IsNullOrEmpty(user.PasswordHash))
                        {
                            ErrCode parseError;
                            // The stored login is shown in its resolved form. The parse error is
                            // not checked.
                            emailLabel.Text = SupportLib.UserAreaFunctions.Instance.ResolveUserLogin(user.Login, out parseError);
                            passwordLabel.Password = user.PasswordHash;
                            dirtyFlag = true;
                        }
                    }
                    else
                    {
                        emailLabel.Text = string.Empty;
                        passwordLabel.Password = string.Empty;
                    }
                }
            });
            // Each preparation unlocks the controls and clears any earlier error, so a return from
            // the error page starts in a clean state.
            Block(false);
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        /// <summary>
        /// Any edit gives the user three fresh attempts and hides the error.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            tries = 0;
            if (isErrorState)
            {
                ChangeState(false);
            }
        }
    }
}
