/*
 * Lists the current product as a fresh install, plus one update entry for each other product that
 * InstructionLoader found. The user's choice is recorded on the shared product instruction before
 * the wizard moves on. Choosing the install leads to the install path page; choosing an update
 * stores the chosen description and leads to the login page. In silent mode DoWork picks the
 * update itself, and PageControl starts it because IsWorkNeeded then returns true.
 * ListItemsContainer is the row model, exposing text and colours that change with selection.
 */
namespace InstHostWpf.Forms {
    using InstHostWpf.Services;
    using InstInterface;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    public partial class ProductsPage : Page, IPage {
        private PageControl control;
        public ProductsPage() {
            this.InitializeComponent();
            this.title.Text = "Доступные версии DocsVision:";
            this.continueButton.Content = "Продолжить";
        }
        public ProductsPage(PageControl control) : 
                this() {
            this.control = control;
        }
        /// <summary>
        /// Silent path: the current version is parsed up to the first underscore, so "5.0.1_3"
        /// becomes Version 5.0.1, and Version throws on text that is not a dotted number.
        /// GetUpdatedProduct chooses the product, the status and the next page, which are applied
        /// only if the service recorded no error.
        /// </summary>
        public void DoWork() {
            if (SilentInstallerService.IsSilentMode) {
                IProductInstallInstruction product = InstructionLoader.GetInstance().product;
                ProductInstructionStatusEnum status;
                PageName nextPage;
                System.Version version = new System.Version(product.ProductDescription.Version.Split('_')[0]);
                ProductDescription productDescription = SilentInstallerService.GetUpdatedProduct(
                            InstructionLoader.GetInstance().OtherProducts, 
                            version, out status, out nextPage);
                if (!(SilentInstallerService.HasError)) {
                    product.UpdatedProduct = productDescription;
                    product.Status = status;
                    this.control.NextPage(nextPage);
                }
            }
        }
        public bool IsWorkNeeded() {
            return SilentInstallerService.IsSilentMode;
        }
        public void CreateSingleProduct(ItemType action, ProductDescription product, string version = "1.0.0.0") {
            ListItemsContainer item = new ListItemsContainer(action, product, version);
            this.Products.Items.Add(item);
        }
        /// <summary>
        /// Nothing happens without a selection. An install row sets status Install and goes to the
        /// install path page. An update row sets status Update, stores the row's product as
        /// UpdatedProduct and goes to the login page.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            ListItemsContainer container = (this.Products.SelectedItem as ListItemsContainer);
            if ((container != null)) {
                if ((container.Type == ItemType.Install)) {
                    InstructionLoader.GetInstance().product.Status = ProductInstructionStatusEnum.Install;
                    this.control.NextPage(PageName.InstallPathPage);
                    return;
                }
                InstructionLoader.GetInstance().product.Status = ProductInstructionStatusEnum.Update;
                InstructionLoader.GetInstance().product.UpdatedProduct = container.Product;
                this.control.NextPage(PageName.LoginPage);
            }
        }
        public void Pause() {
        }
        public void Continue() {
        }
        /// <summary>
        /// Rebuilds the list each time the page is shown. The install row is added first unless
        /// only updates are allowed, and each update row gets the current product's version string.
        /// </summary>
        public void Prepare(object param = null) {
            this.Products.Items.Clear();
            IProductInstallInstruction product = InstructionLoader.GetInstance().product;
            if (!(product.OnlyUpdateOldVersion)) {
                this.CreateSingleProduct(ItemType.Install, product.ProductDescription, "Пользовательская установка");
            }
            System.Collections.Generic.List<ProductDescription> otherProducts = InstructionLoader.GetInstance().OtherProducts;
            string version = product.ProductDescription.Version;
            foreach (ProductDescription p in otherProducts) {
                this.CreateSingleProduct(ItemType.Update, p, version);
            }
            if ((otherProducts.Count > 0)) {
                // Preselects the first update row: index 1 behind the install row, or 0 when there
                // is none. Example: two other products with installs allowed give the rows
                // Install, Update, Update, and index 1 is selected. With no other products nothing
                // is preselected.
                this.Products.SelectedIndex = (product.OnlyUpdateOldVersion ? 0 : 1);
            }
            this.Products.Focus();
        }
        /// <summary>
        /// Newly selected rows get white text on green, and deselected rows get black text on
        /// white.
        /// </summary>
        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            for (int i = 0; (i < e.AddedItems.Count); i++) {
                ListItemsContainer container = (e.AddedItems[i] as ListItemsContainer);
                if ((container != null)) {
                    container.SetColor(Brushes.White, true);
                }
            }
            for (int i = 0; (i < e.RemovedItems.Count); i++) {
                ListItemsContainer container = (e.RemovedItems[i] as ListItemsContainer);
                if ((container != null)) {
                    container.SetColor(Brushes.Black, false);
                }
            }
        }
    public class ListItemsContainer : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Product is stored only for update rows. Install rows leave it null, and Button_Click
        /// reads it only for updates. For the install row the version argument carries a caption
        /// instead of a version number.
        /// </summary>
        public ListItemsContainer(ItemType type, ProductDescription product, string version = "1.0.0.0") {
            this.Type = type;
            this.Version = version;
            if ((type == ItemType.Install)) {
                this.Text = "Установить";
            } else {
                this.Product = product;
                this.Text = "Обновить";
            }
        }
        public ItemType Type {
            get;
        }
        public ProductDescription Product {
            get;
        }
        public string Version {
            get;
        }
        public string Text {
            get;
        }
        /// <summary>
        /// The text colour is the argument either way; only the background depends on isSelected.
        /// </summary>
        public void SetColor(SolidColorBrush color, bool isSelected) {
            if (isSelected) {
                this.Color = color;
                this.BColor = Brushes.Green;
            } else {
                this.Color = color;
                this.BColor = Brushes.White;
            }
            // The list's items are bound to Color and BColor: repaint them.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(null));
        }
        public SolidColorBrush Color {
            get;
            private set;
        } = Brushes.Black;
        public SolidColorBrush BColor {
            get;
            private set;
        } = Brushes.White;
    }
    }
}
