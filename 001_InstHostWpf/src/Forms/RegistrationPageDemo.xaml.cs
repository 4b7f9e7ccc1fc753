/*
 * Asks for an email only and registers it, with an empty password, through the
 * AuthorizationService singleton on a worker thread. On success it requests a licence and moves to
 * the installation page. If the service reports that the user already exists, the email goes to
 * the login page instead, whose Prepare puts it in the email field. A failed email check stays on
 * the page with an error row, and a licence failure goes to the error page. As on the login page,
 * clicks are capped at three until the field is edited or the page is prepared again.
 */
namespace InstHostWpf.Forms {
    using InstHostWpf.Services;
    using InstInterface;
    using InstGlobal.UserAuth;
    using SupportLib;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading.Tasks;
    public partial class RegistrationPageDemo : Page, IPage {
        /// <summary>
        /// Set from AuthorizationService.GetInstance in the PageControl constructor.
        /// </summary>
        public AuthorizationService authorizationService;
        private PageControl control;
        private PageName id;
        private bool isErrorState;
        private int tries;
        public RegistrationPageDemo() {
            this.InitializeComponent();
            this.title.Text = "Регистрация";
            this.message.Text = "Создайте свой аккаунт, чтобы получить доступ к скачиванию. ";
            this.errorMessage.Text = "Такой пользователь уже существует!";
            this.buttonText.Content = "Продолжить";
            this.AccountLink.Inlines.Clear();
            this.AccountLink.Inlines.Add("Есть аккаунт? войдите");
            this.tries = 0;
        }
        public RegistrationPageDemo(PageControl control) : 
                this() {
            this.control = control;
            try {
                Logger.Write("Создание объекта: LoginPage (WPF)");
                if ((this.authorizationService == null)) {
                    this.authorizationService = AuthorizationService.GetInstance();
                }
            } catch (System.Exception lastError) {
                Logger.Write("Не удалось создать объект: LoginPage (WPF)", lastError);
                // Closes the window and ends the process.
                control.ExitWithError();
            }
            this.id = PageName.RegistrationPage;
            this.ChangeState(false);
        }
        public bool IsWorkNeeded() {
            return false;
        }
        public void DoWork() {
        }
        /// <summary>
        /// The email is checked locally before any request. An invalid one shows the error and
        /// unblocks the controls without calling the service, but still uses up one of the three
        /// tries. Example: three invalid clicks in a row leave tries at 3, and the button does
        /// nothing until the text changes.
        /// </summary>
        private async void NextButtonClick(object sender, RoutedEventArgs e) {
            bool isEmailCorrect;
            if ((this.tries < 3)) {
                this.tries = (this.tries + 1);
                // Clears the error row from the previous attempt before blocking the controls.
                this.ChangeState(false);
                this.Block(true);
                string login = this.emailTextBox.Text;
                isEmailCorrect = this.authorizationService.IsCorrectEmail(login);
                ErrCode error = ErrCode.None;
                if (isEmailCorrect) {
                    Logger.Write("Выполняется запрос на регистрацию");
                    await Task.Run(() => 
                        {
                            // Registration sends only the login; the password is left empty.
                            this.authorizationService.Registration(new User {
                                    Login = login,
                                    Password = string.Empty,
                                }
                            );
                            error = this.authorizationService.ErrorCode;
                        }
                    );
                    try {
                        // An existing account redirects to the login page with the email as the
                        // Prepare parameter.
                        if ((error == ErrCode.UserAlreadyExists)) {
                            this.control.NextPage(PageName.LoginPage, login);
                        } else {
                            // Any other registration result leads to the licence request. The
                            // outcome is judged from ErrorCode read afterwards, and the returned
                            // value is not used.
                            await Task.Run(() => 
                                {
                                    return this.authorizationService.GetLicense();
                                }
                            );
                            if ((this.authorizationService.ErrorCode != ErrCode.None)) {
                                this.control.ErrorPage(this.id, new ErrorPageInfo {
                                            IsManyMessages = false,
                                            IsRepeatable = true,
                                            Title = "Авторизация",
                                            Message = EnumSupport.GetEnumDescription(this.authorizationService.ErrorCode),
                                        });
                            } else {
                                // On success the controls stay blocked; Prepare unblocks them the
                                // next time the page is shown.
                                this.control.NextPage(PageName.InstallationPage);
                            }
                        }
                    } catch (System.Exception lastError) {
                        Logger.Write("Возникла непредвиденная ошибка", lastError);
                        this.control.ErrorPage(this.id, new ErrorPageInfo {
                                    IsRepeatable = true,
                                    Message = "При авторизации возникли проблемы",
                                    Title = "Авторизация",
                                });
                    }
                } else {
                    this.ChangeState(true, "Некорректный email");
                    this.Block(false);
                }
            }
        }
        /// <summary>
        /// Goes to the login page without a parameter, so its Prepare loads any stored credentials
        /// from the registry.
        /// </summary>
        private void AccountLink_Click(object sender, RoutedEventArgs e) {
            this.control.NextPage(PageName.LoginPage);
        }
        /// <summary>
        /// The error layout moves the button and the link down by 39: the button's top margin goes
        /// from 217 to 256, and the link's from 272 to 311.
        /// </summary>
        private void ChangeState(bool isErrorState, string message = null) {
            this.isErrorState = isErrorState;
            if (!(isErrorState)) {
                this.errorIcon.Visibility = Visibility.Hidden;
                this.errorMessage.Visibility = Visibility.Hidden;
                this.nextButton.Margin = new Thickness(180, 217, 180, 0);
                this.linkLabel.Margin = new Thickness(185, 272, 185, 0);
            } else {
                this.errorIcon.Visibility = Visibility.Visible;
                this.errorMessage.Visibility = Visibility.Visible;
                this.nextButton.Margin = new Thickness(180, 256, 180, 0);
                this.linkLabel.Margin = new Thickness(185, 311, 185, 0);
                if ((message != null)) {
                    Logger.Write(("Ошибка регистрации: " + message));
                    this.errorMessage.Text = message;
                } else {
                    Logger.Write("Вызвана неопознанная ошибка");
                    this.errorMessage.Text = "Произошла неизвестная ошибка";
                }
            }
        }
        private void Block(bool isBlocked) {
            this.nextButton.IsEnabled = !(isBlocked);
            this.linkLabel.IsEnabled = !(isBlocked);
            this.emailTextBox.IsEnabled = !(isBlocked);
            if (isBlocked) {
                this.buttonText.Visibility = Visibility.Hidden;
                this.loading.Visibility = Visibility.Visible;
            } else {
                this.buttonText.Visibility = Visibility.Visible;
                this.loading.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Resets tries, unblocks controls left blocked by an earlier run, hides the error and
        /// empties the email field.
        /// </summary>
        public void Prepare(object param = null) {
            this.tries = 0;
            this.Block(false);
            if (this.isErrorState) {
                this.ChangeState(false);
            }
            this.emailTextBox.Text = string.Empty;
        }
        public void Pause() {
        }
        public void Continue() {
        }
        /// <summary>
        /// Editing the email restores three attempts and hides a shown error.
        /// </summary>
        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            this.tries = 0;
            if (this.isErrorState) {
                this.ChangeState(false);
            }
        }
    }
}
