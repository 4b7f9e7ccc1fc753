/*
 * Checks the product's software requirements, then moves to the next installer page or to an error
 * page listing what is missing. The constructor points the shared requirement service at the
 * current install instruction and hooks a callback that marks failure and collects one warning per
 * unavailable requirement. DoWork runs the check and picks the route from the instruction's
 * status. Prepare resets the success flag before a run, since DoWork does not.
 */
using System.Windows;
using System.Windows.Controls;
using InstHostWpf.Services;
using InstInterface;
using InstInterface.Requirements;
using System.Collections.Generic;

namespace InstHostWpf.Forms
{
    /// <summary>
    ///     Interaction logic for SoftwareInspectionPage.xaml
    /// </summary>
    public partial class SoftwareInspectionPage : Page, IPage
    {
        private bool IsSuccess = true;
        private PageControl control;
        private PageName id;
        private RequirementService service;
        private List<MessageStruct> messages;

        private SoftwareInspectionPage()
        {
            InitializeComponent();
            title.Text = LangStrings.SoftInspectionTitle;
        }

        public SoftwareInspectionPage(PageControl control) : this()
        {
            this.control = control;
            this.id = PageName.SoftwareInspectionPage;
            messages = new List<MessageStruct>();
            service = RequirementService.GetInstance();
            var instruct = InstructionLoader.GetInstance().product;
            service.Soft = new List<IProductInstallInstruction>() { instruct };
            // Adds to messages and clears IsSuccess for each requirement whose IsAvailable is
            // false; nothing here sets IsSuccess back to true.
            service.Defined = new System.Action(() => 
            {
                foreach (var soft in service.Requirements)
                {
                    if (!soft.IsAvailable)
                    {
                        IsSuccess = false;
                        messages.Add(new MessageStruct() { Message = soft.WarningText, ExternalLink = soft.ExternalLink });
                    }
                }
            });
        }

        public void DoWork()
        {
            messages.Clear();
            service?.Define();
            IProductInstallInstruction instruct = InstructionLoader.GetInstance().product;
            // Order matters: Install is tested first, then the repair parameter, so an Update or
            // Unknown instruction marked for repair goes to InstallationPage. A status matching no
            // branch leaves nextPage Empty, and then success navigates nowhere.
            PageName nextPage = PageName.Empty;
            if (instruct.Status == ProductInstructionStatusEnum.Install)
            {
                nextPage = PageName.InstallPathPage;
            }
            else if (instruct.GetCustomParam(LangStrings.Checkboxrepair) == LangStrings.Checkboxrepair_Labek)
            {
                nextPage = PageName.InstallationPage;
            }
            else if (instruct.Status == ProductInstructionStatusEnum.Update)
            {
                nextPage = PageName.LoginPage;
            }
            else if (instruct.Status == ProductInstructionStatusEnum.Unknown)
            {
                nextPage = PageName.ProductsPage;
            }
            else if (instruct.Status == default(ProductInstructionStatusEnum))
            {
                nextPage = PageName.LoginPage;
            }
            if (IsSuccess)
            {
                if (nextPage != PageName.Empty)
                {
                    control.NextPage(nextPage);
                }
            }
            else
            {
                // The error page gets the same messages list and an extra button that skips the
                // check and goes to the page chosen above.
                control.ErrorPage(this.id, new ErrorPageInfo()
                {
                    Title = LangStrings.SoftInspectionMessage,
                    IsManyMessages = true,
                    IsRepeatable = true,
                    Messages = messages,
                    AdditionalButtonName = LangStrings.NoCheckSoftMessage,
                    AdditionalButtonAction = (o, args) => control.NextPage(nextPage)
                });
            }
        }

        public bool IsWorkNeeded()
        {
            return true;
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
            IsSuccess = true;
            messages.Clear();
        }
    }
}
