/*
 * Builds the settings dialog. The constructor applies the stored colour theme, and the Load
 * handler creates the page controls, registers each in allPages with a running index, and arranges
 * their tree nodes. Each node carries its page's tag, and GetPageByTag maps a node back to its
 * page so that ShowPage can swap that page into the panel. Mouse clicks, double clicks and
 * keyboard selection all go through the click handler, which offers to save the page being left
 * before switching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Built from the DarkTheme setting under General. LoadBool falls back to the default
        /// "false" when the value can't be read, which gives the light theme.
        /// </summary>
        public Theme ColorTheme = null;

        public SettingsForm()
        {
            InitializeComponent();

            ColorTheme = ThemeManager.GetTheme(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme));
            // This runs after InitializeComponent so the designer's controls exist to be coloured.
            // With the light theme, ApplyThemeForForm returns at once and the designer colours
            // stay.
            ThemeManager.ApplyThemeForForm(this, ColorTheme);

            allPages = new List<SettingsPage>();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private List<SettingsPage> allPages;
        private SettingsPage shownPage;
        /// <summary>
        /// Holds the last index handed out. It starts at 0 and is pre-incremented, so the first
        /// page gets 1 and each later page the next number.
        /// </summary>
        private int pageIndex;

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            PageGeneral pageGeneral = new PageGeneral("General settings", this);
            PageBlank pageBlank = new PageBlank("Text Editor", "Under this item you can configure Text Editor behavior and appearance.", this);
            PageEditorNsis pageEditorNSIS = new PageEditorNsis("NSIS settings", this);
            PageEditorInnoSetup pageEditorInnoSetup = new PageEditorInnoSetup("Inno Setup settings", this);

            // With both modules licensed, the tree becomes General, then Text Editor with NSIS and
            // Inno Setup as its children, then About. The current top-level node waits in rootNode
            // until a later blank page or AddLastPage adds it to the tree.
            TreeNode rootNode = new TreeNode("Root");
            AddPage(pageGeneral, ref rootNode);
            AddPage(pageBlank, ref rootNode);

            bool isLicensed = AppProtector.AppProtectorInterface.IsModuleLicensed(
            VisualInstaller.PackageHelpers.enCaption,
            AppProtector.LicenseProduct.enVisualAndInstaller,
            AppProtector.LicenseSubProduct.enVisualInstallerNSIS,
            VisualInstaller.PackageHelpers.enProductVersion,
            VisualInstaller.PackageHelpers.enTrial);
            // An unlicensed page is never added, so it takes no index. For example, Inno Setup
            // gets 3 instead of 4 when NSIS is unlicensed.
            if (isLicensed)
                AddPage(pageEditorNSIS, ref rootNode);

            isLicensed = AppProtector.AppProtectorInterface.IsModuleLicensed(
            VisualInstaller.PackageHelpers.enCaption,
            AppProtector.LicenseProduct.enVisualAndInstaller,
            AppProtector.LicenseSubProduct.enVisualInstallerInnoSetup,
            VisualInstaller.PackageHelpers.enProductVersion,
            VisualInstaller.PackageHelpers.enTrial);
            if (isLicensed)
                AddPage(pageEditorInnoSetup, ref rootNode);

            AddLastPage(ref rootNode);

            // Shows the page of the first top-level node, General, without selecting that node.
            ShowPage(GetPageByTag((PageTag)treeViewPages.Nodes[0].Tag));
        }

        private void ShowPage(SettingsPage page)
        {
            // Clearing first keeps a single page in the panel. shownPage then records which page
            // the click handler checks for changes.
            panelSettings.Controls.Clear();
            panelSettings.Controls.Add(page);
            shownPage = page;
        }


        private void AddPage(SettingsPage newPage, ref TreeNode rootNode)
        {
            newPage.Index = ++pageIndex;
            allPages.Add(newPage);

            TreeNode newNode = new TreeNode(newPage.Caption);
            newNode.Tag = newPage.GetTag();

            // The first page only becomes the pending root; it reaches the tree later.
            if (allPages.Count == 1)
            {
                rootNode = newNode;
            }
            else if (newPage.IsBlank())
            {
                // A blank page starts a new group: the pending root is added to the tree, and the
                // blank page becomes the parent for the pages after it.
                treeViewPages.Nodes.Add(rootNode);
                rootNode = newNode;
            }
            else
            {
                // Any other page becomes a child of the pending root.
                rootNode.Nodes.Add(newNode);
            }
        }

        private void AddLastPage(ref TreeNode rootNode)
        {
            // The pending group is added before About, so About is always the last top-level node.
            treeViewPages.Nodes.Add(rootNode);

            PageAbout pageAbout = new PageAbout("About...", this);
            pageAbout.Index = ++pageIndex;
            allPages.Add(pageAbout);

            TreeNode newNode = new TreeNode(pageAbout.Caption);
            newNode.Tag = pageAbout.GetTag();

            treeViewPages.Nodes.Add(newNode);
        }

        /// <summary>
        /// The page checked for unsaved changes is the page shown in the panel, the page being left
        /// (the tree's selection may already be the target, or stay there after Cancel), while the
        /// page shown next belongs to the clicked node e.Node.
        /// </summary>
        private void treeViewPages_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            SettingsPage currentPage = shownPage;

            if (currentPage != null)
            {
                if (currentPage.WasChanged)
                {
                    string message = string.Format("The page '{0}' was changed. Do you want to save your changes?", currentPage.Caption);
                    DialogResult result = MessageBox.Show(message, VisualInstaller.PackageHelpers.enCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                    switch (result)
                    {
                        // Cancel keeps shownPage on screen with its changes still pending, even if
                        // the tree selection has already moved.
                        case DialogResult.Cancel:
                            break;
                        case DialogResult.Yes:
                            // The page's changes are saved before it leaves the panel.
                            currentPage.SaveChanges();
                            ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                            break;
                        case DialogResult.No:
                            // Switches pages without saving.
                            ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                }
            }
            else
            {
                ShowPage(GetPageByTag((PageTag)e.Node.Tag));
            }
        }

        /// <summary>
        /// Only the page shown is saved; other pages are left as they are.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            SettingsPage currentPage = shownPage;
            if (currentPage != null)
            {
                currentPage.SaveChanges();
            }
        }

        private SettingsPage GetPageByTag(PageTag tag)
        {
            for (int i = 0; i < allPages.Count; i++)
            {
                SettingsPage tmpPage = allPages[i];
                // Linear search that returns the first page whose tag compares equal, or null when
                // none matches.
                if (tmpPage.GetTag() == tag)
                    return tmpPage;
            }
            return null;
        }

        /// <summary>
        /// Empty. When the form is shown with ShowDialog, it closes through the DialogResult.Cancel
        /// that the designer sets on this button.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
        }

        private void treeViewPages_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A double click runs the same save prompt and page switch as a single click.
            treeViewPages_NodeMouseClick(sender, e);
        }

        private void treeViewPages_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Mouse selections are skipped here because NodeMouseClick already handles them. Only
            // keyboard selection is forwarded, with made-up click arguments of which the handler
            // reads only the node.
            if (e.Action == TreeViewAction.ByKeyboard)
            {
                treeViewPages_NodeMouseClick(sender, new TreeNodeMouseClickEventArgs(e.Node, MouseButtons.Left, 0, 0, 0));
            }
        }
    }
}
