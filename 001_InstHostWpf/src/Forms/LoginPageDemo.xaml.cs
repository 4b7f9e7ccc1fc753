/*
 * Drives a sign-in form. The typed email and password, or credentials loaded from the registry, go
 * to the AuthorizationService singleton on a worker thread. On success a licence is requested and
 * PageControl moves on to the installation page. A rejected login stays on the form with an error
 * row and a shifted layout, while a failed licence request goes to the error page. PageControl
 * calls Prepare each time the page is shown, which resets the attempt counter, refills the fields
 * and unblocks the controls; dirtyFlag records whether the fields still hold registry data rather
 * than typed input.
 */
namespace InstHostWpf.Forms {
    using InstHostWpf.Services;
    using InstInterface;
    using InstGlobal;
    using InstGlobal.UserAuth;
    using SupportLib;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading.Tasks;
    public partial class LoginPageDemo : Page, IPage {
        /// <summary>
        /// Set from AuthorizationService.GetInstance in the PageControl constructor; the login
        /// click reads it.
        /// </summary>
        public AuthorizationService authorizationService;
        private PageName id;
        private bool isErrorState;
        private PageControl control;
        private IProductInstallInstruction product;
        /// <summary>
        /// True while the fields show credentials that Prepare loaded from the registry; the login
        /// click then sends the stored User, with its password hash, instead of building one from
        /// the fields. It is cleared when the email field gets focus, which also empties both
        /// fields.
        /// </summary>
        private bool dirtyFlag;
        private User user;
        /// <summary>
        /// Login clicks since the last edit or Prepare. Once it reaches 3, further clicks are
        /// ignored until TextChanged, PasswordChanged or Prepare sets it back to 0.
        /// </summary>
        private int tries;
        public LoginPageDemo() {
            this.InitializeComponent();
            this.title.Text = "Авторизация";
            this.email.Text = "Адрес электронной почты:";
            this.password.Text = "Пароль:";
            this.errorMessage.Text = "Логин или пароль неверны!";
            this.buttonText.Content = "Продолжить";
            this.RemindLink.Inlines.Clear();
            this.RemindLink.Inlines.Add("Напомнить регистрационные данные");
            this.RegisterLink.Inlines.Clear();
            this.RegisterLink.Inlines.Add("Еще нет аккаунта? Создайте его");
            // Prepare overrides this: it clears the flag and sets it again only when registry
            // credentials were found.
            this.dirtyFlag = true;
        }
        /// <summary>
        /// Runs after the parameterless constructor has set the captions. The product comes from
        /// InstructionLoader, so the page must be built after the instructions are loaded, which
        /// PageControl.AddPages does by creating it after LoadSoftInstructions. Any failure here
        /// closes the window and ends the process through ExitWithError.
        /// </summary>
        public LoginPageDemo(PageControl control) : 
                this() {
            this.control = control;
            try {
                Logger.Write("Создание объекта: LoginPage (WPF)");
                if ((this.authorizationService == null)) {
                    this.authorizationService = AuthorizationService.GetInstance();
                }
                this.product = InstructionLoader.GetInstance().product;
                this.authorizationService.CurrentProduct = this.product;
            } catch (System.Exception lastError) {
                Logger.Write("Не удалось создать объект: LoginPage (WPF)", lastError);
                control.ExitWithError();
            }
            this.id = PageName.LoginPage;
            // Starts with the error row hidden and the compact layout.
            this.ChangeState(false);
        }
        public bool IsWorkNeeded() {
            return false;
        }
        public void DoWork() {
        }
        /// <summary>
        /// Runs on the UI thread. Both service calls run through Task.Run so the form stays
        /// responsive while Block(true) shows the loading indicator. The field values are read
        /// before the first await so the worker lambda never touches controls. On success the
        /// controls stay blocked while navigation proceeds, and the next Prepare unblocks them.
        /// </summary>
        private async void LoginButton_Click(object sender, RoutedEventArgs e) {
            // Example: after three failed attempts tries is 3, and this click does nothing until
            // the user edits a field.
            if ((this.tries < 3)) {
                this.tries = (this.tries + 1);
                this.Block(true);
                string login = this.emailLabel.Text;
                string password = this.passwordLabel.Password;
                // Written inside the worker lambda and read after the await, which resumes on the
                // UI thread.
                ErrCode error = ErrCode.None;
                if ((this.authorizationService != null)) {
                    Logger.Write("Выполняется авторизация");
                    await Task.Run(() => 
                        {
                            // While registry credentials are still shown, the User that Prepare
                            // loaded is sent unchanged, carrying the stored hash rather than the
                            // field text.
                            if (!this.dirtyFlag) {
                                this.user = new User {
                                    Login = login,
                                    Password = password,
                                };
                            }
                            this.authorizationService.Authorize(this.user);
                            // The service reports the outcome through its ErrorCode property
                            // rather than a return value.
                            error = this.authorizationService.ErrorCode;
                        }
                    );
                }
                if ((error == ErrCode.None)) {
                    // Hides any earlier error row before the licence request.
                    this.ChangeState(false);
                    await Task.Run(() => 
                        {
                            // The returned value is not used; success is judged by ErrorCode
                            // afterwards.
                            return this.authorizationService.GetLicense();
                        }
                    );
                    try {
                        if ((this.authorizationService.ErrorCode != ErrCode.None)) {
                            // The page id tells the error page which page raised the error, and
                            // the message is the description attached to the ErrCode.
                            this.control.ErrorPage(this.id, new ErrorPageInfo {
                                        IsManyMessages = false,
                                        IsRepeatable = true,
                                        Title = "Авторизация",
                                        Message = EnumSupport.GetEnumDescription(this.authorizationService.ErrorCode),
                                    });
                            return;
                        }
                        this.control.NextPage(PageName.InstallationPage);
                    } catch (System.Exception lastError) {
                        Logger.Write("Возникла непредвиденная ошибка", lastError);
                        this.control.ErrorPage(this.id, new ErrorPageInfo {
                                    IsRepeatable = true,
                                    Message = "При авторизации возникли проблемы",
                                    Title = "Авторизация",
                                });
                    }
                } else {
                    // A blocked IP and a missing connection each get their own text, and any other
                    // code falls through to the generic message below. In every case the controls
                    // are unblocked so the user can retry within the three-try limit.
                    if ((error == ErrCode.BlockedIp)) {
                        Logger.Write("Доступ заблокирован");
                        this.ChangeState(true, "Доступ заблокирован. Попробуйте позже");
                        this.Block(false);
                    } else {
                        if ((error == ErrCode.NoServerConnection)) {
                            Logger.Write("Нет соединения с сервером");
                            this.ChangeState(true, "Нет соединения с сервером");
                            this.Block(false);
                        } else {
                            Logger.Write(("Код ошибки: " + error.ToString()));
                            // No message is passed, so ChangeState logs an unknown error and shows
                            // its generic text.
                            this.ChangeState(true);
                            this.Block(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any exception thrown by NextPage is only logged.
        /// </summary>
        private void RegisterLink_Click(object sender, RoutedEventArgs e) {
            try {
                this.control.NextPage(PageName.RegistrationPage);
            } catch (System.Exception lastError) {
                Logger.Write("Ошибка", lastError);
            }
        }
        private void RemindLink_Click(object sender, RoutedEventArgs e) {
            try {
                Logger.Write("Запрос на восстановление пароля");
                // Opens the link with the system's default handler; a failure is only logged.
                Process.Start("https://dev.vendor.example/home/remind");
            } catch (System.Exception lastError) {
                Logger.Write("Ошибка", lastError);
            }
        }
        /// <summary>
        /// Disables every input and link and swaps the button caption for the loading indicator, or
        /// restores both.
        /// </summary>
        private void Block(bool isBlocked) {
            this.loginButton.IsEnabled = !(isBlocked);
            this.emailLabel.IsEnabled = !(isBlocked);
            this.passwordLabel.IsEnabled = !(isBlocked);
            this.remindLabel.IsEnabled = !(isBlocked);
            this.registerLabel.IsEnabled = !(isBlocked);
            if (isBlocked) {
                this.buttonText.Visibility = Visibility.Hidden;
                this.loading.Visibility = Visibility.Visible;
            } else {
                this.buttonText.Visibility = Visibility.Visible;
                this.loading.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Shows or hides the error row and moves the controls below it. The error layout pushes
        /// each control down by 41: the button's top margin goes from 222 to 263, and the remind
        /// link's bottom margin from 108 to 67.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null) {
            this.isErrorState = isErrorState;
            if (!(isErrorState)) {
                this.errorIcon.Visibility = Visibility.Hidden;
                this.errorMessage.Visibility = Visibility.Hidden;
                this.loginButton.Margin = new Thickness(180, 222, 180, 0);
                this.remindLabel.Margin = new Thickness(184, 0, 345, 108);
                this.registerLabel.Margin = new Thickness(353, 277, 186, 0);
                this.separator.Margin = new Thickness(321, 282, 329, 0);
            } else {
                this.errorIcon.Visibility = Visibility.Visible;
                this.errorMessage.Visibility = Visibility.Visible;
                this.loginButton.Margin = new Thickness(180, 263, 180, 0);
                this.remindLabel.Margin = new Thickness(184, 0, 345, 67);
                this.registerLabel.Margin = new Thickness(353, 318, 186, 0);
                this.separator.Margin = new Thickness(321, 323, 329, 0);
                if ((message != null)) {
                    this.errorMessage.Text = message;
                } else {
                    Logger.Write("Неопознанная ошибка");
                    this.errorMessage.Text = "Ошибка";
                }
            }
        }
        /// <summary>
        /// The first focus on the email field after registry credentials were filled clears both
        /// fields and drops dirtyFlag, so the next login uses what the user types.
        /// </summary>
        private void emailLabel_GotFocus(object sender, RoutedEventArgs e) {
            if (this.dirtyFlag) {
                this.dirtyFlag = false;
                this.emailLabel.Text = string.Empty;
                this.passwordLabel.Password = string.Empty;
            }
        }
        /// <summary>
        /// Leaves tries and dirtyFlag unchanged.
        /// </summary>
        public void ResetState() {
            this.emailLabel.Text = string.Empty;
            this.passwordLabel.Password = string.Empty;
            if (this.isErrorState) {
                this.ChangeState(false);
            }
        }
        /// <summary>
        /// PageControl calls this through the page's dispatcher each time the page is shown. A
        /// non-null param is cast to a login string, which RegistrationPageDemo passes when the
        /// user already exists, and it only fills the email field. Otherwise the stored credentials
        /// for the current product are read from the registry. When both the login and the hash are
        /// present, the password box receives the hash and dirtyFlag is set.
        /// </summary>
        public void Prepare(object param = null) {
            this.tries = 0;
            // Cleared first, so a page shown again without registry data treats the fields as
            // typed input.
            this.dirtyFlag = false;
            this.Dispatcher.Invoke(() => 
                {
                    if ((param != null)) {
                        this.emailLabel.Text = ((string)(param));
                    } else {
                        this.user = UserAuthInfo.GetAuthInfoFromRegistry(this.product.ProductDescription.Manufacturer, this.product.ProductDescription.Locale, this.product.ProductDescription.Name);
                        if ((this.user != null)) {
                            if ((!(string.IsNullOrEmpty(this.user.Login)) 
                                        && !(string.IsNullOrEmpty(this.user.PasswordHash)))) {
                                ErrCode errCode;
                                // The email field shows the login that ResolveUserLogin returns
                                // for the stored one.
                                this.emailLabel.Text = UserAreaFunctions.Instance.ResolveUserLogin(this.user.Login, out errCode);
                                this.passwordLabel.Password = this.user.PasswordHash;
                                this.dirtyFlag = true;
                            }
                        } else {
                            this.emailLabel.Text = string.Empty;
                            this.passwordLabel.Password = string.Empty;
                        }
                    }
                }
            );
            // Unblocks controls that an earlier successful login left blocked.
            this.Block(false);
            if (this.isErrorState) {
                this.ChangeState(false);
            }
        }
        public void Pause() {
        }
        public void Continue() {
        }
        /// <summary>
        /// Any edit gives the user three fresh attempts and hides a shown error.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e) {
            this.tries = 0;
            if (this.isErrorState) {
                this.ChangeState(false);
            }
        }
        /// <summary>
        /// Same reset as TextChanged, for the password box.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e) {
            this.tries = 0;
            if (this.isErrorState) {
                this.ChangeState(false);
            }
        }
    }
}
