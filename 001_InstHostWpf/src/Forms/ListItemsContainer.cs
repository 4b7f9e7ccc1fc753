/*
 * Builds one list row from one of three XAML templates: an installable product, an updatable
 * installed product, or a purchase that can be activated. The constructor borrows the template's
 * main grid, fills in its texts and keeps a list of its labels. Later, SetColor recolours those
 * labels when the owning list selects or deselects the row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SupportLib;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// The Type property tells the owner which of Product or License holds the row's data.
    /// </summary>
    public class ListItemsContainer : UserControl
    {
        private Grid grid;

        /// <summary>
        /// Holds the labels found directly in the grid, or one level down inside a StackPanel.
        /// SetColor changes only these.
        /// </summary>
        private List<Label> lables;

        /// <summary>
        /// These two brushes come from the update template's resources. They are assigned only for
        /// update rows and stay null otherwise.
        /// </summary>
        private Brush normal;

        private Brush selected;

        public ListItemsContainer(ItemType type, InstInterface.ProductDescription product, string newVersion = "1.0.0.0")
        {
            this.lables = new List<Label>();
            Type = type;
            Product = product;

            // The row height is taken from the template grid's height, with the grid's margin set
            // to zero, so the row matches the template exactly.
            if (Type == ItemType.Install)
            {
                InstallGrid installGrid = new InstallGrid();
                installGrid.MainGrid.Margin = new System.Windows.Thickness(0);
                this.Height = installGrid.MainGrid.Height;
                installGrid.ProductName.Content = $"{ Product.Name } - { Product.Locale } - { Product.Version }";
                grid = installGrid.MainGrid;
            }
            if (Type == ItemType.Update)
            {
                Containers.UpdateControl updateControl = new InstHostWpf.Containers.UpdateControl();
                normal = updateControl.Resources["HeaderNormalBackgroundBrushKey"] as Brush;
                selected = updateControl.Resources["HeaderSelectedBackgroundBrushKey"] as Brush;
                updateControl.MainGrid.Margin = new System.Windows.Thickness(0);
                this.Height = updateControl.MainGrid.Height;
                // For the name "Editor", locale "en", version "1.0" and newVersion "2.0", the row
                // reads "Editor - en - 1.0 (2.0)".
                updateControl.ProductName.Content = string.Format("{0} - {1} - {2} ({3})", Product.Name, Product.Locale, Product.Version, newVersion);
                updateControl.ProductPath.Content = product.InstallDir;
                grid = updateControl.MainGrid;
            }

            // Labels nested more than one level deep, or inside panels other than a StackPanel,
            // are not collected and are never recoloured.
            foreach (UIElement item in grid.Children)
            {
                Label label = item as Label;
                if (label != null) lables.Add(label);
                StackPanel panel = item as StackPanel;
                if (panel != null)
                {
                    foreach (UIElement panelElement in panel.Children)
                    {
                        Label panelLabel = panelElement as Label;
                        if (panelLabel != null) lables.Add(panelLabel);
                    }
                }
            }
            // The borrowed grid becomes this control's content. The template object itself is not
            // kept.
            this.Content = grid;
        }

        /// <summary>
        /// Licence rows take their single label text from the licence object's ToString.
        /// </summary>
        public ListItemsContainer(SupportLib.SaleHardwareAccessibility license)
        {
            this.lables = new List<Label>();
            Type = ItemType.License;
            License = license;
            Containers.LicenseGrid licenseGrid = new InstHostWpf.Containers.LicenseGrid();
            licenseGrid.MainGrid.Margin = new System.Windows.Thickness(0);
            this.Height = licenseGrid.MainGrid.Height;
            licenseGrid.LicenseLabel.Content = license.ToString();

            grid = licenseGrid.MainGrid;

            foreach (UIElement item in grid.Children)
            {
                Label lable = item as Label;
                if (lable != null) lables.Add(lable);
                StackPanel panel = item as StackPanel;
                if (panel != null)
                {
                    foreach (UIElement panelElement in panel.Children)
                    {
                        Label panelLabel = panelElement as Label;
                        if (panelLabel != null) lables.Add(panelLabel);
                    }
                }
            }
            this.Content = grid;
        }

        public ItemType Type { get; }

        public InstInterface.ProductDescription Product { get; }

        public SaleHardwareAccessibility License { get; }

        public HardwareDescription Hardware { get; }

        /// <summary>
        /// Gives every collected label the passed brush, except the one named "stateValue". That
        /// label uses the template's selected or normal brush, depending on the selection flag.
        /// </summary>
        public void SetColor(Brush brush, bool selection)
        {
            foreach (var lable in lables)
            {
                if (lable.Name == "stateValue")
                {
                    if (selection)
                    {
                        lable.Foreground = selected;
                    }
                    else
                    {
                        lable.Foreground = normal;
                    }
                }
                else
                {
                    lable.Foreground = brush;
                }
            }
        }
    }
}
