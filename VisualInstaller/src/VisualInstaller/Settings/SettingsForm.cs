/*
 * Hosts the settings pages: a tree on the left lists them, and the panel on the right shows one
 * page at a time. Load builds every page, links each tree node to its page through a PageTag, and
 * shows the first node. Selecting a node by mouse or keyboard goes through one switch routine,
 * which asks whether to save a changed page before leaving it. shownPage is the one page that both
 * switching and OK act on. allPages and pageIndex grow together as pages are added.
 */
using AppProtector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public class SettingsForm : Form
    {
        public Theme ColorTheme;
        private List<SettingsPage> allPages;
        private SettingsPage shownPage;
        private int pageIndex;
        private TreeView treeViewPages;
        private Panel panelSettings;
        private Button buttonCancel;
        public Button buttonOK;
        private IContainer components;
        private Label labelMessage;

        public SettingsForm()
        {
            // the pages enable and disable the OK button of the form that shows them
            SettingsPage.FormSettings = this;
            InitializeComponent();

            // The theme choice comes from a stored boolean under the General settings and is
            // applied to the form before any page exists.
            ColorTheme = ThemeManager.GetTheme(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme));
            ThemeManager.ApplyThemeForForm(this, ColorTheme);

            allPages = new List<SettingsPage>();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            var pageGeneral = new PageGeneral("General settings", this);
            var pageEditor = new PageBlank("Text Editor", "Under this item you can configure Text Editor behavior and appearance.", this);
            var pageEditorNsis = new PageEditorNsis("NSIS settings", this);
            var pageEditorInnoSetup = new PageEditorInnoSetup("Inno Setup settings", this);

            var rootTreeNode = new TreeNode("Root");
            AddPage(pageGeneral, ref rootTreeNode);
            AddPage(pageEditor, ref rootTreeNode);

            // The NSIS page is added only when this licensing check returns true; if it is
            // skipped, later pages take the next index, so the Inno Setup page would get 3 instead
            // of 4.
            var licensed = AppProtectorInterface.IsModuleLicensed("Visual & Installer", LicenseProduct.enVisualAndInstaller,
                LicenseSubProduct.enVisualInstallerNSIS, "1.0.5.4", "LICENSE_KEY_PLACEHOLDER");
            if (licensed)
                AddPage(pageEditorNsis, ref rootTreeNode);

            licensed = AppProtectorInterface.IsModuleLicensed("Visual & Installer", LicenseProduct.enVisualAndInstaller,
                LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", "LICENSE_KEY_PLACEHOLDER");
            if (licensed)
                AddPage(pageEditorInnoSetup, ref rootTreeNode);

            AddLastPage(ref rootTreeNode);

            // Nodes[0] is the General node, so the first page added is the one shown first.
            ShowPage(GetPageByTag((PageTag)treeViewPages.Nodes[0].Tag));
        }

        private void ShowPage(SettingsPage page)
        {
            // Clearing first keeps the panel hosting exactly one page.
            panelSettings.Controls.Clear();
            panelSettings.Controls.Add(page);
            shownPage = page;
        }

        /// <summary>
        /// Builds the tree one level deep through the ref node. The first page is only held, and a
        /// blank page adds the held node to the tree and is held in its place. Any other page
        /// becomes a child of the held node. With every page licensed the tree is General, then
        /// Text Editor with NSIS and Inno Setup under it, with indices 1 to 4.
        /// </summary>
        private void AddPage(SettingsPage newPage, ref TreeNode rootNode)
        {
            // pageIndex starts at 0 and is incremented before use, so indices start at 1.
            newPage.Index = pageIndex += 1;
            allPages.Add(newPage);
            var pageNode = new TreeNode(newPage.Caption);
            pageNode.Tag = newPage.GetTag();

            if (allPages.Count == 1)
            {
                rootNode = pageNode;
                return;
            }
            if (newPage.IsBlank())
            {
                treeViewPages.Nodes.Add(rootNode);
                rootNode = pageNode;
            }
            else
            {
                rootNode.Nodes.Add(pageNode);
            }
        }

        /// <summary>
        /// The node still held by AddPage is not in the tree yet and must be added here, before
        /// About, which becomes its own top-level node with the next index.
        /// </summary>
        private void AddLastPage(ref TreeNode rootNode)
        {
            treeViewPages.Nodes.Add(rootNode);

            var pageAbout = new PageAbout("About...", this);
            pageAbout.Index = pageIndex += 1;
            allPages.Add(pageAbout);
            var pageNode = new TreeNode(pageAbout.Caption);
            pageNode.Tag = pageAbout.GetTag();
            treeViewPages.Nodes.Add(pageNode);
        }

        private void treeViewPages_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The page shown in the panel is the page being left, and e.Node the target (the
            // tree's selection may already be the target, or stay there after Cancel).
            var page = shownPage;
            // Cancel leaves the current page shown, Yes saves it before switching, and No switches
            // without calling SaveChanges.
            if (page != null)
            {
                if (page.WasChanged)
                {
                    DialogResult dialogResult = MessageBox.Show(string.Format("The page '{0}' was changed. Do you want to save your changes?", page.Caption),
                        "Visual & Installer", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    switch (dialogResult)
                    {
                        case DialogResult.Cancel:
                            {
                                return;
                            }
                        case DialogResult.Yes:
                            {
                                page.SaveChanges();
                                ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                                return;
                            }
                        case DialogResult.No:
                            {
                                ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                                return;
                            }
                    }
                }
                else
                {
                    ShowPage(GetPageByTag((PageTag)e.Node.Tag));
                    return;
                }
            }
            else
            {
                ShowPage(GetPageByTag((PageTag)e.Node.Tag));
            }
        }

        /// <summary>
        /// The button's DialogResult is OK, so a form shown with ShowDialog closes after this
        /// handler runs; the button starts disabled.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Only the page shown is saved.
            var page = shownPage;
            if (page != null)
            {
                page.SaveChanges();
            }
        }

        /// <summary>
        /// Linear search over allPages that returns null when no page's tag matches.
        /// </summary>
        private SettingsPage GetPageByTag(PageTag tag)
        {
            for (int i = 0; i < allPages.Count; i++)
            {
                var page = allPages[i];
                if (page.GetTag() == tag)
                {
                    return page;
                }
            }
            return null;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the same switch logic as a single click; if the target is already shown, it is
        /// shown again.
        /// </summary>
        private void treeViewPages_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            treeViewPages_NodeMouseClick(sender, e);
        }

        private void treeViewPages_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only keyboard selection is forwarded, because mouse clicks already reach
            // NodeMouseClick. The synthesized arguments carry just the node, the only field the
            // handler reads.
            if (e.Action == TreeViewAction.ByKeyboard)
            {
                treeViewPages_NodeMouseClick(sender, new TreeNodeMouseClickEventArgs(e.Node, MouseButtons.Left, 0, 0, 0));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the tree, panel, buttons and note. OK starts disabled, and both buttons carry
        /// DialogResult values that close a modal form.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SettingsForm));
            this.treeViewPages = new System.Windows.Forms.TreeView();
            this.panelSettings = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // treeViewPages
            // 
            this.treeViewPages.Location = new System.Drawing.Point(12, 12);
            this.treeViewPages.Name = "treeViewPages";
            this.treeViewPages.Size = new System.Drawing.Size(172, 317);
            this.treeViewPages.TabIndex = 5;
            this.treeViewPages.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewPages_AfterSelect);
            this.treeViewPages.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewPages_NodeMouseClick);
            this.treeViewPages.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewPages_NodeMouseDoubleClick);
            // 
            // panelSettings
            // 
            this.panelSettings.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSettings.Location = new System.Drawing.Point(190, 12);
            this.panelSettings.Name = "panelSettings";
            this.panelSettings.Size = new System.Drawing.Size(402, 317);
            this.panelSettings.TabIndex = 6;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(517, 342);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(436, 342);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 342);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(418, 37);
            this.labelMessage.TabIndex = 9;
            this.labelMessage.Text = "Certain settings may require the Project/Solution reload or Visual Studio restart." +
                "               Settings are stored in Windows registry as Per User (in HKCU root)" +
                ".";
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(604, 377);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.panelSettings);
            this.Controls.Add(this.treeViewPages);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Visual & Installer - Settings";
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            this.ResumeLayout(false);

        }
    }
}
