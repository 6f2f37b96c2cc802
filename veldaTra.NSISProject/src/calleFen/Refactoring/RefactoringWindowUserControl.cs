/*
 * Shows the references found for a searched token as a two-level tree: one root line and one
 * checkable child per reference. From the tree the user can step through references, search the
 * results, copy them, check or uncheck them and rename. The host passes three handlers to the
 * constructor, and they are attached to a RefactoringEvents object. Double-click, Next/Prev,
 * Refresh and Rename raise them through that object. The host fills the tree with ClearResults,
 * then AddRootItem, then one AddItem per reference. Each reference node carries its DropDownMember
 * in Tag, which DrawNode uses to bold the referenced span and which navigation passes back to the
 * host. The dark theme flag is read once when the control is built and switches colors and tooltip
 * drawing. Button, node and menu images all index into one image list built from two bitmap strips
 * in a fixed order.
 */
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using veldaTra.NSISLanguage;
using VisualInstaller.Settings;

namespace calleFen.Refactoring
{
    /// <summary>
    /// Callers fill it in a fixed order: ClearResults, AddRootItem, then AddItem per reference,
    /// before any IsReferenceChecked call. SetFindText or SetRenameText writes the summary label,
    /// which Copy All later places first on the clipboard.
    /// </summary>
    public class RefactoringWindowUserControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Context menu item Tags hold 1-based image numbers. This offset moves them past the icons
        /// loaded ahead of them in the image list. For example, Tag "1" gives 31, which is image
        /// index 30. A Tag of "0" gets no image.
        /// </summary>
        private const int ContextMenuImagesIndex = 30;
        /// <summary>
        /// Holds the host's three handlers. Every go-to, refresh and rename started from this
        /// control is raised through this one object.
        /// </summary>
        private RefactoringEvents _refactoringEvents;
        /// <summary>
        /// Empty means there is no active search, and Find Next and Find Prev return at once.
        /// buttonSearch_Click sets it. Clear All and Escape in the search box reset it.
        /// </summary>
        private string _lastSearch = String.Empty;
        /// <summary>
        /// Starts true to match the Line Numbers menu item, which is checked in
        /// InitializeComponent. Both flip on each click, so they stay in step.
        /// </summary>
        private bool _lineNumbers = true;
        /// <summary>
        /// Both theme fields are read only in the constructor, so a later change of the setting
        /// does not reach a control that already exists.
        /// </summary>
        private Theme _colorTheme;
        private bool _darkTheme;

        /// <summary>
        /// Container for the context menu, image list and tooltip, which are created with it in
        /// InitializeComponent, so Dispose releases them through this field.
        /// </summary>
        private IContainer components;
        private TreeView treeViewReferences;
        private Button buttonNext;
        private Button buttonPrev;
        private Label labelSearch;
        private ImageList imageList;
        private Button buttonRefresh;
        private ToolTip toolTip;
        private Button buttonRename;
        private TextBox textBoxRename;
        private ProgressBar progressBar;
        private Label labelRename;
        private Button buttonCopyResults;
        private ContextMenuStrip contextMenuStripReferences;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem copyAllToolStripMenuItem;
        private ToolStripMenuItem refreshResultsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem findInResultsToolStripMenuItem;
        private ToolStripMenuItem findNextInResultsToolStripMenuItem;
        private ToolStripMenuItem findPrevInResultsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem clearAllToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem checkAllToolStripMenuItem;
        private ToolStripMenuItem uncheckAllToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem tooltipsToolStripMenuItem;
        private ToolStripMenuItem lineNumbersToolStripMenuItem;
        private Panel panelSearch;
        private Button buttonSearch;
        private TextBox textBoxSearch;
        private CheckBox checkBoxSearchWholeWords;
        private CheckBox checkBoxSearchCaseSensitive;

        #endregion

        #region Constructor

        /// <summary>
        /// Steps run in a fixed order: settings, then designer controls, then images, then theme
        /// colors. The image step needs the image list that InitializeComponent creates, and the
        /// theme colors overwrite the designer defaults, so they must come last.
        /// </summary>
        public RefactoringWindowUserControl(OnGoToHandler onGoTo, OnRefreshHandler onRefresh, OnRenameHandler onRename)
        {
            // Handlers are wired and the theme is read before InitializeComponent, because event
            // handlers wired there use _colorTheme.
            _refactoringEvents = new RefactoringEvents();
            _refactoringEvents.GoTo += onGoTo;
            _refactoringEvents.Refresh += onRefresh;
            _refactoringEvents.Rename += onRename;
            _darkTheme = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme);
            _colorTheme = ThemeManager.GetTheme(_darkTheme);

            InitializeComponent();

            try
            {
                // Both bitmaps are looked up by name in the assembly that defines
                // NSISLanguageService, so they must be embedded there under exactly these names. A
                // missing resource makes the Bitmap constructor throw, and the catch below logs
                // it.
                Assembly a = typeof(NSISLanguageService).Assembly;

                Stream intellisenseIcons = a.GetManifestResourceStream("veldaTra.NSISProject.Resources.IntelliSenseIcons.bmp");
                Bitmap intellisenseBmp = new Bitmap(intellisenseIcons);
                // Fuchsia is made transparent only in the first strip. The second strip relies on
                // the image list's own TransparentColor.
                intellisenseBmp.MakeTransparent(Color.Fuchsia);
                // AddStrip cuts the bitmap into 16 by 16 images, the ImageSize set in
                // InitializeComponent, and appends them. The strip's width must therefore be a
                // multiple of 16, and its height must be 16.
                this.imageList.Images.AddStrip(intellisenseBmp);

                Stream refactoringIcons = a.GetManifestResourceStream("veldaTra.NSISProject.Resources.Refactoring24bit.bmp");
                this.imageList.Images.AddStrip(new Bitmap(refactoringIcons));

                // These indices refer to positions in the two strips added above, in order.
                // Changing either bitmap or the order of AddStrip shifts them.
                this.buttonNext.ImageIndex = 21;
                // Each caption is cleared only after its image index is set. If loading fails
                // first, the buttons keep their one-letter captions from InitializeComponent, such
                // as N and P, so they stay usable.
                this.buttonNext.Text = string.Empty;
                this.buttonPrev.ImageIndex = 22;
                this.buttonPrev.Text = string.Empty;
                this.buttonRefresh.ImageIndex = 23;
                this.buttonRefresh.Text = string.Empty;
                this.buttonRename.ImageIndex = 28;
                this.buttonRename.Text = string.Empty;
                this.buttonCopyResults.ImageIndex = 29;
                this.buttonCopyResults.Text = String.Empty;
                this.buttonSearch.ImageIndex = 31;
                this.buttonSearch.Text = string.Empty;

                // Menu items get their actual images later, each time the menu opens, in
                // contextMenuStripReferences_Opening.
                this.contextMenuStripReferences.ImageList = this.imageList;

                // Hides the rename box, label and button and shows the progress bar in their
                // place. Because this runs inside the try, an image failure leaves the designer's
                // visibility, where the rename label and the progress bar both show.
                ShowHideRenameControls(false);
            }
            catch (Exception e)
            {
                // Failure is only traced, so the control still comes up, just without icons.
                System.Diagnostics.Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[RefactoringWindowUserControl] Loading images failed: {0}", e.Message));
            }

            // initialize tooltip properties for owner drawn handling
            toolTip.AutoPopDelay = 3000;
            // AutoPopDelay hides a tip after three seconds. InitialDelay and ReshowDelay, in
            // milliseconds, apply to the first tip and to moving between tips. ShowAlways keeps
            // tips showing when the tool window is not active.
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 400;
            toolTip.ShowAlways = true;

            // The light theme keeps the designer colors and the tree's built-in node tooltips.
            // Only the dark theme repaints the controls and replaces node tooltips with one
            // owner-drawn tooltip for the whole tree, set in treeViewReferences_MouseMove.
            if (_darkTheme)
            {
                // initialize references colors for dark theme
                this.BackColor = _colorTheme.GetColor(ThemeColor.FormBack);
                this.labelSearch.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
                this.treeViewReferences.BackColor = _colorTheme.GetColor(ThemeColor.TreeBack);
                this.treeViewReferences.ForeColor = _colorTheme.GetColor(ThemeColor.TreeItemsText);
                this.textBoxRename.ForeColor = _colorTheme.GetColor(ThemeColor.TreeItemsText);
                this.textBoxRename.BackColor = _colorTheme.GetColor(ThemeColor.TreeBack);
                this.labelRename.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
                this.panelSearch.BackColor = _colorTheme.GetColor(ThemeColor.FormBack);
                this.textBoxSearch.ForeColor = _colorTheme.GetColor(ThemeColor.TreeItemsText);
                this.textBoxSearch.BackColor = _colorTheme.GetColor(ThemeColor.TreeBack);
                this.checkBoxSearchCaseSensitive.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
                this.checkBoxSearchWholeWords.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);

                // stop tooltips while in owner drawn mode
                this.treeViewReferences.ShowNodeToolTips = false;

                // init custom tooltip drawing
                toolTip.BackColor = _colorTheme.GetColor(ThemeColor.TooltipBack);
                toolTip.ForeColor = _colorTheme.GetColor(ThemeColor.TooltipText);
                // This ToolTip component also carries the button tips set in InitializeComponent,
                // so with OwnerDraw on, ToolTip_Draw paints those in the theme colors too.
                toolTip.OwnerDraw = true;
                toolTip.Draw += new DrawToolTipEventHandler(ToolTip_Draw);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The progress bar sits at the same spot as the rename box, so the two are shown
        /// alternately.
        /// </summary>
        public void ShowHideRenameControls(bool visible)
        {
            this.buttonRename.Visible = visible;
            this.textBoxRename.Visible = visible;
            this.labelRename.Visible = visible;
            this.progressBar.Visible = !visible;
        }

        /// <summary>
        /// SetProgress values must stay between zero and this maximum, or the ProgressBar throws.
        /// </summary>
        public void InitProgress(int value)
        {
            this.progressBar.Maximum = value;
        }

        public void SetProgress(int value)
        {
            this.progressBar.Value = value;
        }

        /// <summary>
        /// The index is the child's position under the first root. It matches the order of AddItem
        /// calls only while no node has been cut or deleted. A root must exist.
        /// </summary>
        public bool IsReferenceChecked(int index)
        {
            // The indexers throw ArgumentOutOfRangeException when the tree is empty or the index
            // is past the last child. That happens, for example, after Clear All or after
            // references were removed from the menu.
            TreeNode root = this.treeViewReferences.Nodes[0];
            return root.Nodes[index].Checked;
        }

        public void ClearResults()
        {
            // Unlike Clear All, this keeps _lastSearch. Find Next on newly added results still
            // looks for the text of the last search.
            this.treeViewReferences.Nodes.Clear();
        }

        /// <summary>
        /// The root has no Tag. DrawNode, the double-click handler and the navigation buttons use a
        /// null Tag to tell the root from a reference.
        /// </summary>
        public void AddRootItem(string fileName)
        {
            // Image 27 serves the root in both normal and selected state. It is an index into the
            // combined list built in the constructor.
            TreeNode root = new TreeNode(fileName, 27, 27);
            // The root starts checked like its children. When the user clicks its box,
            // treeViewReferences_AfterCheck passes the new state down to every reference.
            root.Checked = true;
            this.treeViewReferences.Nodes.Add(root);
        }

        public void SetFindText(string search, int found, string detail)
        {
            // Both null means the token under the caret was not recognized. Any other mix is
            // formatted as found.
            if (search == null && detail == null)
            {
                this.labelSearch.Text = "No references found (Unrecognized token)";
            }
            else
            {
                // Example: search "Foo", found 3 and detail "function" give: Found 3 references in
                // 1 file to: 'Foo' (function). A null in just one of search or detail is formatted
                // as an empty string.
                this.labelSearch.Text = string.Format("Found {0} references in 1 file to: '{1}' ({2})", found, search, detail);
            }
        }

        public void SetRenameText(string oldName, string newName, int renamedCount, int totalCount)
        {
            // Example: oldName "a", newName "b", 2 renamed of 5 gives: Renamed 2 of 5 references
            // of 'a' in 1 file to: 'b'.
            this.labelSearch.Text = String.Format("Renamed {0} of {1} references of '{2}' in 1 file to: '{3}'", renamedCount, totalCount, oldName, newName);
        }

        /// <summary>
        /// Expand and Colapse act on the first root only and do nothing when the tree is empty.
        /// </summary>
        public void Expand()
        {
            if (this.treeViewReferences.Nodes.Count > 0)
            {
                TreeNode root = this.treeViewReferences.Nodes[0];
                root.ExpandAll();
            }
        }

        public void Colapse()
        {
            if (this.treeViewReferences.Nodes.Count > 0)
            {
                TreeNode root = this.treeViewReferences.Nodes[0];
                root.Collapse();
            }
        }

        /// <summary>
        /// AddItem requires AddRootItem to have run first, since items always go under the first
        /// root node. New items start checked and carry the member in Tag, which marks them as
        /// references rather than the root.
        /// </summary>
        public void AddItem(string line, string scope, DropDownMember member, string tooltip)
        {
            TreeNode item = null;

            if (_lineNumbers)
            {
                // The span's start line is zero-based, so one is added for display. The text
                // before '^' is the prefix, and DrawNode splits on the first '^' to find the code
                // line. The glyph is shifted by a fixed offset to get an index in the combined
                // image list; for example, glyph 220 gives image 3.
                item = new TreeNode(string.Format("{0} ({1}): ^{2}", scope, member.Span.iStartLine + 1, line), member.Glyph - 216 - 1, member.Glyph - 216 - 1);
            }
            else
            {
                item = new TreeNode(string.Format("{0}: ^{1}", scope, line), member.Glyph - 216 - 1, member.Glyph - 216 - 1);
            }

            // if a tooltip is provided, fill it in
            if (!String.IsNullOrEmpty(tooltip))
            {
                item.ToolTipText = tooltip;
            }

            // Tag must stay a DropDownMember. DrawNode, the double-click handler and Next/Prev
            // cast it without a type check.
            item.Tag = member;
            item.Checked = true;

            // Children are appended, so the order of AddItem calls is the order that
            // IsReferenceChecked, Next/Prev and the find commands walk.
            TreeNode root = this.treeViewReferences.Nodes[0];
            root.Nodes.Add(item);
        }
        #endregion

        #region Internal functions

        /// <summary>
        /// function to measure the size of a text drawn with the given font
        /// </summary>
        public static SizeF MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
        {
            // MeasureCharacterRanges measures the glyphs of the range without the padding
            // MeasureString adds. This lets the three parts drawn by DrawNode sit next to each
            // other without gaps.
            System.Drawing.StringFormat format = new System.Drawing.StringFormat();
            // The 1000 by 1000 layout box bounds the measurement. Longer text wraps inside it, so
            // widths beyond 1000 are not reported.
            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, 0, 1000, 1000);

            System.Drawing.CharacterRange[] ranges = { new System.Drawing.CharacterRange(0, text.Length) };
            System.Drawing.Region[] regions = new System.Drawing.Region[1];

            format.SetMeasurableCharacterRanges(ranges);

            regions = graphics.MeasureCharacterRanges(text, font, rect, format);
            // GetBounds gives the box around the measured range. Right and Bottom are returned
            // instead of Width and Height, so any left offset of the first glyph is counted in the
            // x position used for the next part.
            rect = regions[0].GetBounds(graphics);

            return new SizeF(rect.Right, rect.Bottom);
        }

        #endregion

        #region Events

        private void treeViewReferences_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // The root is told apart by its null Tag. In OwnerDrawText mode only the text is
            // painted here, while the TreeView itself still draws the checkbox and image.
            if (e.Node.Tag == null)
            {
                // root node
                Font rootFont = new Font(this.Font, FontStyle.Regular);
                Brush rootBrush = new System.Drawing.SolidBrush(_colorTheme.GetColor(ThemeColor.TreeRootText));
                e.Graphics.DrawString(e.Node.Text, rootFont, rootBrush, (float)e.Bounds.Left, (float)e.Bounds.Top);
                rootFont.Dispose();
                rootBrush.Dispose();
            }
            else
            {
                // child node
                try
                {
                    // The node text is rebuilt here so the referenced span can be drawn in bold
                    // between two regular parts. Example: code line "    Call Foo" with span 9..11
                    // gets an end of 12 after the increment below. With 4 leading blanks that
                    // becomes 5..8, and "Call Foo".Substring(5, 3) yields "Foo".
                    TextSpan reference = ((DropDownMember)e.Node.Tag).Span;
                    // The span end is treated as inclusive, so one is added to make it an
                    // exclusive bound for Substring.
                    reference.iEndIndex = reference.iEndIndex + 1;
                    string nodeText = e.Node.Text;
                    int index = nodeText.IndexOf('^');
                    // nodeNumbering is everything before the first '^', for example "Main (12): ".
                    // It is drawn unchanged. AddItem puts a '^' into every reference node.
                    string nodeNumbering = nodeText.Substring(0, index);
                    string nodeLine = nodeText.Substring(index + 1);
                    int whitespaceCount = 0;
                    // This counts leading spaces and tabs, because the line is trimmed before
                    // slicing and the span offsets count from the untrimmed line.
                    while ((nodeLine[whitespaceCount] == ' ') || (nodeLine[whitespaceCount] == '\t'))
                    {
                        whitespaceCount++;
                    }
                    // we need to correct for whitespaces in the line (used indentation), which should be corrected for to work
                    reference.iStartIndex = reference.iStartIndex - whitespaceCount;
                    // The start is clamped so a span that began inside the indentation still
                    // slices from the first visible character.
                    if (reference.iStartIndex < 0)
                    {
                        reference.iStartIndex = 0;
                    }
                    reference.iEndIndex = reference.iEndIndex - whitespaceCount;
                    // Trim removes the leading blanks, which matches the shift above, and any
                    // trailing blanks, which only shortens the last part.
                    nodeLine = nodeLine.Trim();
                    // The span must fall inside the trimmed line. Otherwise a Substring throws,
                    // the catch logs it, and the rest of that node's text is not drawn, while
                    // other nodes still draw.
                    string nodeRestLine = nodeLine.Substring(0, reference.iStartIndex);
                    string nodeRefLine = nodeLine.Substring(reference.iStartIndex, reference.iEndIndex - reference.iStartIndex);
                    string nodeLeftLine = nodeLine.Substring(reference.iEndIndex, nodeLine.Length - reference.iEndIndex);

                    // draw unhighlighted part of line
                    Font lineFont = new Font(this.Font, FontStyle.Regular);
                    Brush lineBrush = new System.Drawing.SolidBrush(_colorTheme.GetColor(ThemeColor.TreeItemsText));
                    // The prefix and the text before the reference are drawn as one string, so a
                    // single measurement gives the x offset of the bold part.
                    e.Graphics.DrawString(nodeNumbering + nodeRestLine, lineFont, lineBrush, (float)e.Bounds.Left, (float)e.Bounds.Top);

                    // determine offset to place remaining parts of line
                    SizeF unrefWidth = MeasureDisplayStringWidth(e.Graphics, nodeNumbering + nodeRestLine, lineFont);

                    // draw highlighted part of line
                    Font refFont = new Font(this.Font, FontStyle.Bold);
                    Brush refBrush = new System.Drawing.SolidBrush(_colorTheme.GetColor(ThemeColor.TreeHighlight));
                    // The bold part starts at the measured width of everything before it. The last
                    // part then starts after both widths added together.
                    e.Graphics.DrawString(nodeRefLine, refFont, refBrush, (float)e.Bounds.Left + unrefWidth.Width, (float)e.Bounds.Top);

                    // determine offset to place remaining parts of line
                    SizeF refWidth = MeasureDisplayStringWidth(e.Graphics, nodeRefLine, refFont);

                    // draw remaining unhighlighted part of line
                    e.Graphics.DrawString(nodeLeftLine, lineFont, lineBrush, (float)e.Bounds.Left + refWidth.Width + unrefWidth.Width, (float)e.Bounds.Top);
                    // Fonts and brushes are made for each draw and disposed here, because DrawNode
                    // runs for every visible node on each repaint.
                    lineFont.Dispose();
                    lineBrush.Dispose();
                    refFont.Dispose();
                    refBrush.Dispose();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[RefactoringWindowUserControl] DrawNode failed: {0}", ex.Message));
                }
            }
        }

        private void treeViewReferences_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only reference nodes navigate. Double-clicking the root does nothing.
            if (e.Node.Tag != null)
            {
                _refactoringEvents.OnGoTo((DropDownMember)e.Node.Tag);
            }
        }
        /// <summary>
        /// Steps to the next reference and wraps to the first after the last. It then navigates to
        /// it, unless the selection is the root. With no reference listed it does nothing.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            // Two guards are needed: one for a tree with no root at all, and one for a root
            // without references. Both would make FirstNode below null.
            if (this.treeViewReferences.Nodes.Count < 1 || this.treeViewReferences.Nodes[0].Nodes.Count < 1)
            {
                return;
            }
            if (this.treeViewReferences.SelectedNode == null)
            {
                this.treeViewReferences.SelectedNode = this.treeViewReferences.Nodes[0].FirstNode;
            }
            else
            {
                // When the root is selected and is the only root, its NextNode is null. The step
                // below then lands on the first reference, the same way the last reference wraps.
                this.treeViewReferences.SelectedNode = this.treeViewReferences.SelectedNode.NextNode;
            }
            if (this.treeViewReferences.SelectedNode == null)
            {
                this.treeViewReferences.SelectedNode = this.treeViewReferences.Nodes[0].FirstNode;
            }
            // The selection cannot be null here, since the root has at least one child. This check
            // only guards the cast of Tag.
            if (this.treeViewReferences.SelectedNode.Tag != null)
            {
                _refactoringEvents.OnGoTo((DropDownMember)this.treeViewReferences.SelectedNode.Tag);
            }
        }

        /// <summary>
        /// Steps to the previous reference. When there is no selection or the first one is passed,
        /// it wraps to the last child by walking NextNode. With no reference listed it does nothing.
        /// </summary>
        private void buttonPrev_Click(object sender, EventArgs e)
        {
            if (this.treeViewReferences.Nodes.Count < 1 || this.treeViewReferences.Nodes[0].Nodes.Count < 1)
            {
                return;
            }
            if (this.treeViewReferences.SelectedNode == null)
            {
                // Walks NextNode from the first reference to the last. The time grows with the
                // number of references.
                TreeNode lastNode = this.treeViewReferences.Nodes[0].FirstNode;
                while (lastNode.NextNode != null)
                {
                    lastNode = lastNode.NextNode;
                }
                this.treeViewReferences.SelectedNode = lastNode;
            }
            else
            {
                // From the root, PrevNode is null when it is the only root, so this also wraps to
                // the last reference.
                this.treeViewReferences.SelectedNode = this.treeViewReferences.SelectedNode.PrevNode;
            }
            if (this.treeViewReferences.SelectedNode == null)
            {
                TreeNode lastNode = this.treeViewReferences.Nodes[0].FirstNode;
                while (lastNode.NextNode != null)
                {
                    lastNode = lastNode.NextNode;
                }
                this.treeViewReferences.SelectedNode = lastNode;
            }
            if (this.treeViewReferences.SelectedNode.Tag != null)
            {
                _refactoringEvents.OnGoTo((DropDownMember)this.treeViewReferences.SelectedNode.Tag);
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            _refactoringEvents.OnRefresh();
        }

        /// <summary>
        /// The name is trimmed, and a blank name raises no event. The box is cleared either way.
        /// </summary>
        private void buttonRename_Click(object sender, EventArgs e)
        {
            // initiate rename
            string newText = this.textBoxRename.Text.Trim();

            if (!string.IsNullOrEmpty(newText))
            {
                _refactoringEvents.OnRename(newText);
            }
            this.textBoxRename.Text = string.Empty;
        }

        private void textBoxRename_KeyDown(object sender, KeyEventArgs e)
        {
            // initiate rename immediately
            if (e.KeyCode == Keys.Return)
            {
                // Null sender and arguments are passed because buttonRename_Click uses neither.
                // Return is handled the same way as a click.
                buttonRename_Click(null, null);
            }
        }

        private void treeViewReferences_MouseMove(object sender, MouseEventArgs e)
        {
            // Only relevant for Dark Theme
            if (!_darkTheme)
            {
                return;
            }

            TreeNode node = treeViewReferences.GetNodeAt(e.X, e.Y);
            // When tooltips are turned off in the menu, the else branch clears the shared tooltip
            // on every mouse move over the tree.
            if (node != null && tooltipsToolStripMenuItem.Checked)
            {
                // GetToolTip returns an empty string when no tip is set, so the comparison also
                // works before the first tip has been shown.
                string currentToolTip = toolTip.GetToolTip(treeViewReferences);
                // The tooltip is only reset when the hovered node's text differs, so moving within
                // one node does not restart the popup. Nodes with no tooltip leave the previous
                // one in place.
                if (!node.ToolTipText.Equals(currentToolTip))
                {
                    if (!String.IsNullOrEmpty(node.ToolTipText))
                    {
                        // set tooltip
                        toolTip.SetToolTip(treeViewReferences, node.ToolTipText);
                    }
                }
            }
            else
            {
                // Clearing the tooltip when the pointer is off any node, or tooltips are turned
                // off, hides it.
                toolTip.SetToolTip(treeViewReferences, String.Empty);
            }
        }

        private void ToolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            // DrawBackground uses the BackColor set from the theme in the constructor. The text is
            // drawn in the theme's tooltip text color inside the tip's bounds.
            e.DrawBackground();
            e.DrawBorder();
            e.Graphics.DrawString(e.ToolTipText, e.Font, new System.Drawing.SolidBrush(_colorTheme.GetColor(ThemeColor.TooltipText)), e.Bounds);
        }

        #endregion

        /// <summary>
        /// Recursively gives every descendant the same checked state. The references tree is only
        /// two levels deep.
        /// </summary>
        private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    // If the current node has child nodes, call the CheckAllChildsNodes method recursively.
                    this.CheckAllChildNodes(node, nodeChecked);
                }
            }
        }

        private void treeViewReferences_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // The code only executes if the user caused the checked state to change.
            if (e.Action != TreeViewAction.Unknown && e.Node.Nodes.Count > 0)
            {
                /* Calls the CheckAllChildNodes method, passing in the current 
                Checked value of the TreeNode whose checked state changed. */
                this.CheckAllChildNodes(e.Node, e.Node.Checked);
            }
        }

        /// <summary>
        /// Clipboard text is the summary label, then the root line, then one line per reference, in
        /// tree order. Clipboard failures are ignored.
        /// </summary>
        private void buttonCopyResults_Click(object sender, EventArgs e)
        {
            // The summary label comes first, so copying with an empty tree still puts the label
            // text on the clipboard.
            string text = this.labelSearch.Text;

            try
            {
                if ((this.treeViewReferences.Nodes.Count > 0) && (this.treeViewReferences.Nodes[0] != null))
                {
                    // Lines are copied as node text, so each reference line keeps its prefix and
                    // '^' marker, for example "Main (12): ^Call Foo".
                    text = text + System.Environment.NewLine + this.treeViewReferences.Nodes[0].Text;
                    foreach (TreeNode childNode in this.treeViewReferences.Nodes[0].Nodes)
                    {
                        text = text + System.Environment.NewLine + childNode.Text;
                    }
                }

                // The catch covers SetText failing, for example when another process holds the
                // clipboard.
                Clipboard.SetText(text);
            }
            catch (System.Exception)
            {
                // IGNORED
            }
        }

        /// <summary>
        /// Colors are reapplied on every opening, because menu items can keep hover colors from
        /// toolStripMenuItem_MouseHover.
        /// </summary>
        private void contextMenuStripReferences_Opening(object sender, CancelEventArgs e)
        {
            int imageIndex;

            // colors for dark theme
            if (_darkTheme)
            {
                this.contextMenuStripReferences.BackColor = _colorTheme.GetColor(ThemeColor.FormBack);
                this.contextMenuStripReferences.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
            }

            // update menu items with images respectivly colors depending on their function (copy, paste, delete, ...)
            foreach (ToolStripItem menuItem in contextMenuStripReferences.Items)
            {
                // colors for dark theme
                if (_darkTheme)
                {
                    menuItem.BackColor = _colorTheme.GetColor(ThemeColor.FormBack);
                    menuItem.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
                }

                // Separators have no Tag and are skipped. Tooltips and Line Numbers have Tag "0",
                // which parses to zero and leaves them without an image.
                if (menuItem.Tag != null)
                {
                    // The Tag must parse as an integer. Every item that has a Tag in
                    // InitializeComponent uses a numeric string.
                    imageIndex = int.Parse(menuItem.Tag.ToString());

                    // Example: Copy has Tag "6", so 6 + 30 = 36, and image index 35 is used,
                    // counted across both strips.
                    if (imageIndex > 0)
                    {
                        // shift by ContextMenuImagesIndex to compensate the IntelliSense images in the image list
                        imageIndex = imageIndex + ContextMenuImagesIndex;

                        // set menu image
                        menuItem.Image = this.imageList.Images[imageIndex - 1];
                    }
                }
            }
        }

        private void toolStripMenuItem_MouseHover(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            if (menuItem != null)
            {
                // The MenuHover color is applied whatever the theme, because this handler does not
                // check _darkTheme.
                menuItem.BackColor = _colorTheme.GetColor(ThemeColor.MenuHover);
                menuItem.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
            }
        }

        private void toolStripMenuItem_MouseLeave(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

            if (menuItem != null)
            {
                // Leaving sets FormBack whatever the theme, the same color the menu gets on
                // opening in the dark theme.
                menuItem.BackColor = _colorTheme.GetColor(ThemeColor.FormBack);
                menuItem.ForeColor = _colorTheme.GetColor(ThemeColor.FormText);
            }
        }

        private void refreshResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shares the Refresh button's path, so Ctrl+R and the button raise the same event.
            buttonRefresh_Click(null, null);
        }

        private void findInResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each click toggles the panel, and the check mark shows whether the panel is open.
            findInResultsToolStripMenuItem.Checked = !findInResultsToolStripMenuItem.Checked;
            panelSearch.Visible = findInResultsToolStripMenuItem.Checked;
            // Focus has no effect while the panel is hidden, so only the click that opens it puts
            // the caret in the search box.
            textBoxSearch.Focus();
        }

        /// <summary>
        /// Searches forward from the item after the selection and stops at the end without
        /// wrapping. Uses the text remembered by the last search.
        /// </summary>
        private void findNextInResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_lastSearch))
            {
                return;
            }

            // Starting one past the selection lets repeated F3 presses move from match to match.
            // With no selection, the search starts at the first reference.
            int startIndex = (treeViewReferences.SelectedNode == null) ? 0 : this.treeViewReferences.SelectedNode.Index + 1;

            for (int i = startIndex; i < this.treeViewReferences.Nodes[0].Nodes.Count; i++)
            {
                TreeNode node = this.treeViewReferences.Nodes[0].Nodes[i];
                // The case check box is read on every press, so changing it affects the next step
                // without a new search.
                if (checkBoxSearchCaseSensitive.Checked)
                {
                    // The text may match anywhere in the node text, including the scope and the
                    // line-number prefix. For example, searching "12" finds "Main (12): ^Call
                    // Foo".
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCulture) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
                else
                {
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Searches backward from the item before the selection, or from the last item when nothing
        /// is selected, and stops at the top.
        /// </summary>
        private void findPrevInResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_lastSearch))
            {
                return;
            }

            // Starting one before the selection steps backward from match to match. From the first
            // reference the start is -1 and the loop does not run.
            int startIndex = (treeViewReferences.SelectedNode == null) ? this.treeViewReferences.Nodes[0].Nodes.Count - 1 : this.treeViewReferences.SelectedNode.Index - 1;

            for (int i = startIndex; i >= 0; i--)
            {
                TreeNode node = this.treeViewReferences.Nodes[0].Nodes[i];
                if (checkBoxSearchCaseSensitive.Checked)
                {
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCulture) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
                else
                {
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected node's text, then removes it from the top-level collection. Later
        /// indexes used by IsReferenceChecked shift after a removal.
        /// </summary>
        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.treeViewReferences.SelectedNode != null)
                {
                    // The copied text is the full node text, including the prefix and the '^'
                    // marker.
                    Clipboard.SetText(this.treeViewReferences.SelectedNode.Text);
                    this.treeViewReferences.Nodes.Remove(this.treeViewReferences.SelectedNode);
                }
            }
            catch (Exception)
            {
                // IGNORED
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.treeViewReferences.SelectedNode != null)
                {
                    Clipboard.SetText(this.treeViewReferences.SelectedNode.Text);
                }
            }
            catch (Exception)
            {
                // IGNORED
            }
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy All and the copy button build the same clipboard text.
            buttonCopyResults_Click(null, null);
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.treeViewReferences.SelectedNode != null)
                {
                    this.treeViewReferences.Nodes.Remove(this.treeViewReferences.SelectedNode);
                }
            }
            catch (Exception)
            {
                // IGNORED
            }
        }

        /// <summary>
        /// The remembered search is reset too, so Find Next and Find Prev do nothing until a new
        /// search.
        /// </summary>
        private void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.treeViewReferences.Nodes.Clear();
            _lastSearch = string.Empty;
        }

        private void checkAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Setting Checked from code raises AfterCheck with an Unknown action, which that
            // handler ignores. That is why the children are set here directly.
            foreach (TreeNode node in this.treeViewReferences.Nodes)
            {
                node.Checked = true;
                if (node.Nodes.Count > 0)
                {
                    this.CheckAllChildNodes(node, true);
                }
            }
        }

        private void uncheckAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same walk as Check All, with false.
            foreach (TreeNode node in this.treeViewReferences.Nodes)
            {
                node.Checked = false;
                if (node.Nodes.Count > 0)
                {
                    this.CheckAllChildNodes(node, false);
                }
            }
        }

        /// <summary>
        /// In the light theme, the built-in node tooltips follow the menu check. In the dark theme
        /// they stay off, and treeViewReferences_MouseMove reads the check instead.
        /// </summary>
        private void tooltipsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // the menu item is checked already; the dark theme draws its own tooltips instead
                this.treeViewReferences.ShowNodeToolTips = this.tooltipsToolStripMenuItem.Checked && !_darkTheme;
            }
            catch (Exception)
            {
                // IGNORED
            }
        }

        /// <summary>
        /// Only items added after the toggle change format; existing nodes keep their text.
        /// </summary>
        private void lineNumbersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _lineNumbers = !_lineNumbers;
        }

        /// <summary>
        /// Only references under the first root are searched. Selection is cleared first so the
        /// first match from the top is chosen, and the text is kept for Find Next and Find Prev.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only text, or an empty tree, returns early. The panel stays open
            // and the previous search text is kept.
            if (String.IsNullOrEmpty(textBoxSearch.Text.Trim()) || treeViewReferences.Nodes.Count == 0)
            {
                return;
            }

            // The panel sits over the lower right of the tree, so it is hidden once a search runs
            // and the matched node is not covered.
            panelSearch.Visible = false;

            this.treeViewReferences.SelectedNode = null;
            _lastSearch = textBoxSearch.Text.Trim();

            // With no match the selection stays null, and a following Find Next starts again from
            // the first reference.
            foreach (TreeNode node in this.treeViewReferences.Nodes[0].Nodes)
            {
                if (checkBoxSearchCaseSensitive.Checked)
                {
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCulture) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
                else
                {
                    if (node.Text.IndexOf(_lastSearch, StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        treeViewReferences.SelectedNode = node;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Escape hides the panel and forgets the search text, which disables F3 and Shift+F3.
        /// </summary>
        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return runs the same search as the button, which also hides the panel when the
                // text is not blank.
                buttonSearch_Click(null, null);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                panelSearch.Visible = false;
                _lastSearch = String.Empty;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Child controls are disposed by base.Dispose. Only the components created with the
        /// container, namely the menu, image list and tooltip, are released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the progress bar and the rename box share the spot at x 615, the search
        /// panel starts hidden over the tree, and the menu items carry numeric Tags that select
        /// their images. The tree and the menu handlers are wired here, while ToolTip_Draw is
        /// attached in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.treeViewReferences = new System.Windows.Forms.TreeView();
            this.contextMenuStripReferences = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.refreshResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.findInResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findNextInResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findPrevInResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.checkAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uncheckAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tooltipsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lineNumbersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonPrev = new System.Windows.Forms.Button();
            this.labelSearch = new System.Windows.Forms.Label();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonRename = new System.Windows.Forms.Button();
            this.buttonCopyResults = new System.Windows.Forms.Button();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.textBoxRename = new System.Windows.Forms.TextBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelRename = new System.Windows.Forms.Label();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.checkBoxSearchWholeWords = new System.Windows.Forms.CheckBox();
            this.checkBoxSearchCaseSensitive = new System.Windows.Forms.CheckBox();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.contextMenuStripReferences.SuspendLayout();
            this.panelSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeViewReferences
            // 
            this.treeViewReferences.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewReferences.CheckBoxes = true;
            this.treeViewReferences.ContextMenuStrip = this.contextMenuStripReferences;
            this.treeViewReferences.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.treeViewReferences.FullRowSelect = true;
            this.treeViewReferences.HideSelection = false;
            this.treeViewReferences.ImageIndex = 0;
            this.treeViewReferences.ImageList = this.imageList;
            this.treeViewReferences.Location = new System.Drawing.Point(4, 46);
            this.treeViewReferences.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.treeViewReferences.Name = "treeViewReferences";
            this.treeViewReferences.SelectedImageIndex = 0;
            this.treeViewReferences.ShowNodeToolTips = true;
            this.treeViewReferences.ShowPlusMinus = false;
            this.treeViewReferences.ShowRootLines = false;
            this.treeViewReferences.Size = new System.Drawing.Size(903, 247);
            this.treeViewReferences.TabIndex = 0;
            this.treeViewReferences.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewReferences_AfterCheck);
            this.treeViewReferences.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeViewReferences_DrawNode);
            this.treeViewReferences.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewReferences_NodeMouseDoubleClick);
            this.treeViewReferences.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeViewReferences_MouseMove);
            // 
            // contextMenuStripReferences
            // 
            this.contextMenuStripReferences.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStripReferences.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshResultsToolStripMenuItem,
            this.toolStripSeparator1,
            this.findInResultsToolStripMenuItem,
            this.findNextInResultsToolStripMenuItem,
            this.findPrevInResultsToolStripMenuItem,
            this.toolStripSeparator2,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.copyAllToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.clearAllToolStripMenuItem,
            this.toolStripSeparator3,
            this.checkAllToolStripMenuItem,
            this.uncheckAllToolStripMenuItem,
            this.toolStripSeparator4,
            this.tooltipsToolStripMenuItem,
            this.lineNumbersToolStripMenuItem});
            this.contextMenuStripReferences.Name = "contextMenuStripReferences";
            this.contextMenuStripReferences.Size = new System.Drawing.Size(330, 418);
            this.contextMenuStripReferences.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripReferences_Opening);
            // 
            // refreshResultsToolStripMenuItem
            // 
            this.refreshResultsToolStripMenuItem.Name = "refreshResultsToolStripMenuItem";
            this.refreshResultsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.refreshResultsToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.refreshResultsToolStripMenuItem.Tag = "1";
            this.refreshResultsToolStripMenuItem.Text = "Refresh Results";
            this.refreshResultsToolStripMenuItem.Click += new System.EventHandler(this.refreshResultsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(326, 6);
            // 
            // findInResultsToolStripMenuItem
            // 
            this.findInResultsToolStripMenuItem.Name = "findInResultsToolStripMenuItem";
            this.findInResultsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.findInResultsToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.findInResultsToolStripMenuItem.Tag = "2";
            this.findInResultsToolStripMenuItem.Text = "Find in Results";
            this.findInResultsToolStripMenuItem.Click += new System.EventHandler(this.findInResultsToolStripMenuItem_Click);
            // 
            // findNextInResultsToolStripMenuItem
            // 
            this.findNextInResultsToolStripMenuItem.Name = "findNextInResultsToolStripMenuItem";
            this.findNextInResultsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.findNextInResultsToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.findNextInResultsToolStripMenuItem.Tag = "3";
            this.findNextInResultsToolStripMenuItem.Text = "Find Next in Results";
            this.findNextInResultsToolStripMenuItem.Click += new System.EventHandler(this.findNextInResultsToolStripMenuItem_Click);
            // 
            // findPrevInResultsToolStripMenuItem
            // 
            this.findPrevInResultsToolStripMenuItem.Name = "findPrevInResultsToolStripMenuItem";
            this.findPrevInResultsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F3)));
            this.findPrevInResultsToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.findPrevInResultsToolStripMenuItem.Tag = "4";
            this.findPrevInResultsToolStripMenuItem.Text = "Find Prev in Results";
            this.findPrevInResultsToolStripMenuItem.Click += new System.EventHandler(this.findPrevInResultsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(326, 6);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.cutToolStripMenuItem.Tag = "5";
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.copyToolStripMenuItem.Tag = "6";
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.copyAllToolStripMenuItem.Tag = "7";
            this.copyAllToolStripMenuItem.Text = "Copy All";
            this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.deleteToolStripMenuItem.Tag = "8";
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.clearAllToolStripMenuItem.Tag = "9";
            this.clearAllToolStripMenuItem.Text = "Clear All";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(326, 6);
            // 
            // checkAllToolStripMenuItem
            // 
            this.checkAllToolStripMenuItem.Name = "checkAllToolStripMenuItem";
            this.checkAllToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.checkAllToolStripMenuItem.Tag = "10";
            this.checkAllToolStripMenuItem.Text = "Check All";
            this.checkAllToolStripMenuItem.Click += new System.EventHandler(this.checkAllToolStripMenuItem_Click);
            // 
            // uncheckAllToolStripMenuItem
            // 
            this.uncheckAllToolStripMenuItem.Name = "uncheckAllToolStripMenuItem";
            this.uncheckAllToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.uncheckAllToolStripMenuItem.Tag = "11";
            this.uncheckAllToolStripMenuItem.Text = "Uncheck All";
            this.uncheckAllToolStripMenuItem.Click += new System.EventHandler(this.uncheckAllToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(326, 6);
            // 
            // tooltipsToolStripMenuItem
            // 
            this.tooltipsToolStripMenuItem.Checked = true;
            this.tooltipsToolStripMenuItem.CheckOnClick = true;
            this.tooltipsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tooltipsToolStripMenuItem.Name = "tooltipsToolStripMenuItem";
            this.tooltipsToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.tooltipsToolStripMenuItem.Tag = "0";
            this.tooltipsToolStripMenuItem.Text = "Tooltips";
            this.tooltipsToolStripMenuItem.Click += new System.EventHandler(this.tooltipsToolStripMenuItem_Click);
            // 
            // lineNumbersToolStripMenuItem
            // 
            this.lineNumbersToolStripMenuItem.Checked = true;
            this.lineNumbersToolStripMenuItem.CheckOnClick = true;
            this.lineNumbersToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lineNumbersToolStripMenuItem.Name = "lineNumbersToolStripMenuItem";
            this.lineNumbersToolStripMenuItem.Size = new System.Drawing.Size(329, 30);
            this.lineNumbersToolStripMenuItem.Tag = "0";
            this.lineNumbersToolStripMenuItem.Text = "Line Numbers";
            this.lineNumbersToolStripMenuItem.Click += new System.EventHandler(this.lineNumbersToolStripMenuItem_Click);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.White;
            // 
            // buttonNext
            // 
            this.buttonNext.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonNext.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonNext.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonNext.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonNext.ImageList = this.imageList;
            this.buttonNext.Location = new System.Drawing.Point(4, 5);
            this.buttonNext.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(30, 31);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "N";
            this.toolTip.SetToolTip(this.buttonNext, "Next Reference");
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // buttonPrev
            // 
            this.buttonPrev.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonPrev.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonPrev.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonPrev.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonPrev.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonPrev.ImageList = this.imageList;
            this.buttonPrev.Location = new System.Drawing.Point(44, 5);
            this.buttonPrev.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonPrev.Name = "buttonPrev";
            this.buttonPrev.Size = new System.Drawing.Size(30, 31);
            this.buttonPrev.TabIndex = 2;
            this.buttonPrev.Text = "P";
            this.toolTip.SetToolTip(this.buttonPrev, "Previous Reference");
            this.buttonPrev.UseVisualStyleBackColor = true;
            this.buttonPrev.Click += new System.EventHandler(this.buttonPrev_Click);
            // 
            // labelSearch
            // 
            this.labelSearch.AutoSize = true;
            this.labelSearch.Location = new System.Drawing.Point(122, 11);
            this.labelSearch.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelSearch.Name = "labelSearch";
            this.labelSearch.Size = new System.Drawing.Size(138, 20);
            this.labelSearch.TabIndex = 3;
            this.labelSearch.Text = "(Nothing selected)";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonRefresh.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRefresh.ImageList = this.imageList;
            this.buttonRefresh.Location = new System.Drawing.Point(82, 5);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(30, 31);
            this.buttonRefresh.TabIndex = 4;
            this.buttonRefresh.Text = "R";
            this.toolTip.SetToolTip(this.buttonRefresh, "Refresh References");
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonRename
            // 
            this.buttonRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRename.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonRename.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonRename.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonRename.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonRename.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRename.ImageList = this.imageList;
            this.buttonRename.Location = new System.Drawing.Point(823, 5);
            this.buttonRename.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Size = new System.Drawing.Size(30, 31);
            this.buttonRename.TabIndex = 5;
            this.buttonRename.Text = "R";
            this.toolTip.SetToolTip(this.buttonRename, "Rename References");
            this.buttonRename.UseVisualStyleBackColor = true;
            this.buttonRename.Visible = false;
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // buttonCopyResults
            // 
            this.buttonCopyResults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyResults.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonCopyResults.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonCopyResults.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonCopyResults.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonCopyResults.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCopyResults.ImageList = this.imageList;
            this.buttonCopyResults.Location = new System.Drawing.Point(871, 5);
            this.buttonCopyResults.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonCopyResults.Name = "buttonCopyResults";
            this.buttonCopyResults.Size = new System.Drawing.Size(30, 31);
            this.buttonCopyResults.TabIndex = 9;
            this.buttonCopyResults.Text = "C";
            this.toolTip.SetToolTip(this.buttonCopyResults, "Copy results to Clipboard");
            this.buttonCopyResults.UseVisualStyleBackColor = true;
            this.buttonCopyResults.Click += new System.EventHandler(this.buttonCopyResults_Click);
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.buttonSearch.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.buttonSearch.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonSearch.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.buttonSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSearch.ImageList = this.imageList;
            this.buttonSearch.Location = new System.Drawing.Point(376, 17);
            this.buttonSearch.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(30, 31);
            this.buttonSearch.TabIndex = 10;
            this.buttonSearch.Text = "S";
            this.toolTip.SetToolTip(this.buttonSearch, "Find");
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // textBoxRename
            // 
            this.textBoxRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRename.Location = new System.Drawing.Point(615, 8);
            this.textBoxRename.Name = "textBoxRename";
            this.textBoxRename.Size = new System.Drawing.Size(195, 26);
            this.textBoxRename.TabIndex = 6;
            this.textBoxRename.Visible = false;
            this.textBoxRename.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxRename_KeyDown);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(615, 9);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(195, 23);
            this.progressBar.TabIndex = 7;
            // 
            // labelRename
            // 
            this.labelRename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRename.AutoSize = true;
            this.labelRename.Location = new System.Drawing.Point(534, 10);
            this.labelRename.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelRename.Name = "labelRename";
            this.labelRename.Size = new System.Drawing.Size(74, 20);
            this.labelRename.TabIndex = 8;
            this.labelRename.Text = "Rename:";
            // 
            // panelSearch
            // 
            this.panelSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSearch.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelSearch.Controls.Add(this.checkBoxSearchWholeWords);
            this.panelSearch.Controls.Add(this.checkBoxSearchCaseSensitive);
            this.panelSearch.Controls.Add(this.buttonSearch);
            this.panelSearch.Controls.Add(this.textBoxSearch);
            this.panelSearch.Location = new System.Drawing.Point(451, 163);
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new System.Drawing.Size(428, 94);
            this.panelSearch.TabIndex = 10;
            this.panelSearch.Visible = false;
            // 
            // checkBoxSearchWholeWords
            // 
            this.checkBoxSearchWholeWords.AutoSize = true;
            this.checkBoxSearchWholeWords.Location = new System.Drawing.Point(196, 54);
            this.checkBoxSearchWholeWords.Name = "checkBoxSearchWholeWords";
            this.checkBoxSearchWholeWords.Size = new System.Drawing.Size(130, 24);
            this.checkBoxSearchWholeWords.TabIndex = 12;
            this.checkBoxSearchWholeWords.Text = "&Whole Words";
            this.checkBoxSearchWholeWords.UseVisualStyleBackColor = true;
            // 
            // checkBoxSearchCaseSensitive
            // 
            this.checkBoxSearchCaseSensitive.AutoSize = true;
            this.checkBoxSearchCaseSensitive.Location = new System.Drawing.Point(23, 54);
            this.checkBoxSearchCaseSensitive.Name = "checkBoxSearchCaseSensitive";
            this.checkBoxSearchCaseSensitive.Size = new System.Drawing.Size(140, 24);
            this.checkBoxSearchCaseSensitive.TabIndex = 11;
            this.checkBoxSearchCaseSensitive.Text = "&Case Sensitive";
            this.checkBoxSearchCaseSensitive.UseVisualStyleBackColor = true;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(23, 17);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(303, 26);
            this.textBoxSearch.TabIndex = 0;
            this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyDown);
            // 
            // RefactoringWindowUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelSearch);
            this.Controls.Add(this.buttonCopyResults);
            this.Controls.Add(this.labelRename);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.textBoxRename);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.labelSearch);
            this.Controls.Add(this.buttonPrev);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.treeViewReferences);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "RefactoringWindowUserControl";
            this.Size = new System.Drawing.Size(914, 300);
            this.contextMenuStripReferences.ResumeLayout(false);
            this.panelSearch.ResumeLayout(false);
            this.panelSearch.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
