/*
 * Owns every wizard page, keyed by PageName, and switches the installation window between them.
 * NextPage and ErrorPage do not switch pages directly; they enqueue an action on
 * nextPageEventQueue. That action picks the page and sets it as the window content through the
 * window's dispatcher. It then prepares the page through the page's own dispatcher and, when the
 * page asks for it, starts its DoWork on the thread pool. Which login and registration pages exist
 * depends on the product's custom parameters, read during construction, and in silent mode any
 * move to or from the error page ends the installer.
 */
namespace InstHostWpf.Forms {
    using InstGlobal.Queues;
    using InstHostWpf.Services;
    using InstInterface;
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Threading.Tasks;
    public class PageControl {
        /// <summary>
        /// Filled once by AddPages. SetCurrentPage indexes it directly, so a PageName that was
        /// never added throws KeyNotFoundException.
        /// </summary>
        private Dictionary<PageName, IPage> pages;
        private InstallationWindow parent;
        /// <summary>
        /// The current page's dispatcher, set by SetCurrentPage; windowDispatcher is the one passed
        /// to the constructor.
        /// </summary>
        private Dispatcher dispatcher;
        private Dispatcher windowDispatcher;
        private DefaultEventQueue nextPageEventQueue;
        public PageControl(InstallationWindow parent, Dispatcher dispatcher) {
            this.parent = parent;
            this.windowDispatcher = dispatcher;
            try {
                Logger.Write("Создание всех страниц мастера установки");
                this.pages = new Dictionary<PageName, IPage>();
                // If AddPages throws, the error is only logged and the dictionary keeps the pages
                // added so far.
                this.AddPages();
            } catch (System.Exception e) {
                Logger.Write("Инициализация страниц не завершена", e);
            }
            this.nextPageEventQueue = new DefaultEventQueue("Последовательная загрузка страниц", 30);
            // The welcome page is the first action queued.
            this.NextPage(PageName.WelcomePage);
        }
        public IPage CurrentPage {
            get;
            private set;
        }
        public PageName CurrentPageName {
            get;
            private set;
        }
        public IProductInstallInstruction CurrentProduct {
            get;
            private set;
        }
        public void NextPage(PageName page, object addParam = null) {
            Logger.Write(("Переход на следующую страницу: " + page.ToString()));
            this.nextPageEventQueue.Enqueue(() => {
                    // ErrorPage requests are ignored here; they go through the ErrorPage method,
                    // which also hands over the error details.
                    if ((page != PageName.ErrorPage)) {
                        // Must come first, because it sets the dispatcher field used by the
                        // Prepare call below.
                        this.SetCurrentPage(page);
                        windowDispatcher.Invoke(() => this.parent.Content = this.CurrentPage);
                        this.dispatcher.Invoke(() => {
                                this.CurrentPage.Prepare(addParam);
                            }
                        );
                        if (this.CurrentPage.IsWorkNeeded()) {
                            // DoWork runs on a pool thread without being awaited, so the queued
                            // action finishes as soon as the work has started.
                            Task.Run(() => {
                                    this.CurrentPage.DoWork();
                                }
                            );
                        }
                    }
                }
            );
        }
        public void ErrorPage(PageName sender, ErrorPageInfo info) {
            this.nextPageEventQueue.Enqueue(() => {
                    this.SetCurrentPage(PageName.ErrorPage);
                    ErrorPage page = (this.CurrentPage as ErrorPage);
                    if ((page != null)) {
                        this.windowDispatcher.Invoke(() => this.parent.Content = page);
                        // Reset before SetError so the new details replace any left from an
                        // earlier error; sender tells the page which page raised it.
                        page.ResetState();
                        page.SetError(info, sender);
                        if (page.IsWorkNeeded()) {
                            Task.Run(() => {
                                    page.DoWork();
                                }
                            );
                        }
                    }
                }
            );
        }
        private void AddPages() {
            // Added first because LoadSoftInstructions receives it as the
            // IProductInstallInstructionProcessor, and the product is only available after that
            // load. Pages such as LoginPageDemo read the product in their constructors.
            this.pages.Add(PageName.InstallationPage, new InstallationPage(this));
            try {
                Logger.Write("Подгрузка инструкций о продуктах в кэш");
                InstructionLoader.GetInstance().LoadSoftInstructions(((IProductInstallInstructionProcessor)(this.pages[PageName.InstallationPage])));
            } catch (System.Exception ex) {
                Logger.Write("Не удалось подгрузить инструкции", ex);
                // A failed load closes the window.
                this.parent.Close();
            }
            this.CurrentProduct = InstructionLoader.GetInstance().product;
            this.pages.Add(PageName.WelcomePage, new WelcomePage(this));
            this.pages.Add(PageName.SoftwareInspectionPage, new SoftwareInspectionPage(this));
            this.pages.Add(PageName.InstallPathPage, new InstallPathPage(this));
            this.pages.Add(PageName.ExternalAssemblies, new ExternalAssembliesPage(this));
            this.pages.Add(PageName.SuccessPage, new SuccessPage(this));
            this.pages.Add(PageName.ErrorPage, new ErrorPage(this));
            this.pages.Add(PageName.ProductsPage, new ProductsPage(this));
            this.pages.Add(PageName.LicensePage, new LicensePage(this));
            this.pages.Add(PageName.UninstallOptions, new UninstallOptions(this));
            // When isInstallNeeded is the string True, no login or registration page is added.
            // Otherwise isDemo equal to True selects LoginPageDemo and sets DemoWithLicense on the
            // service, and any other value selects LoginPage. The comparison is exact and
            // case-sensitive.
            if ((this.CurrentProduct.GetCustomParam("isInstallNeeded") != "True")) {
                if ((this.CurrentProduct.GetCustomParam("isDemo") == "True")) {
                    this.pages.Add(PageName.RegistrationPage, new RegistrationPageDemo(this));
                    this.pages.Add(PageName.LoginPage, new LoginPageDemo(this));
                    AuthorizationService.GetInstance().DemoWithLicense = true;
                } else {
                    this.pages.Add(PageName.RegistrationPage, new RegistrationPageDemo(this));
                    this.pages.Add(PageName.LoginPage, new LoginPage(this));
                }
            }
        }
        private void SetCurrentPage(PageName page) {
            // In silent mode, entering the error page or leaving it ends the installer.
            if (SilentInstallerService.IsSilentMode) {
                if (((this.CurrentPageName == PageName.ErrorPage) 
                            || (page == PageName.ErrorPage))) {
                    SilentInstallerService.ExitWithError(string.Empty, false);
                }
            }
            Logger.Write(("Смена номера текущей страницы: " + page.ToString()));
            this.CurrentPage = this.pages[page];
            // Every page added here is a WPF Page, so the cast yields its dispatcher.
            this.dispatcher = (this.CurrentPage as Page).Dispatcher;
            this.CurrentPageName = page;
        }
        /// <summary>
        /// Closes the window, then ends the process with exit code 1.
        /// </summary>
        public void ExitWithError() {
            this.parent.Close();
            Environment.Exit(1);
        }
    }
}
