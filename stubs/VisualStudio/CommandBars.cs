// Stand-in for Visual Studio's command bars (Microsoft.VisualStudio.CommandBars): the menu
// bar with its popups, the toolbars and the context menus, holding what the add-in adds.
using System.Collections;
using System.Collections.Generic;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStandIn
{
    public partial class CommandBarsStandIn : StandInObject
    {
        public readonly List<CommandBarStandIn> Bars = new List<CommandBarStandIn>();

        public CommandBarsStandIn() : base(typeof(CommandBars))
        {
            var menuBar = Add("MenuBar", MsoBarPosition.msoBarTop, null, false);
            foreach (string popup in new[] { "&File", "&Edit", "&View", "&Project", "&Build", "&Debug", "&Tools", "&Window", "&Help" })
            {
                var control = (CommandBarPopupStandIn)menuBar.ControlList.Add(MsoControlType.msoControlPopup, null, null, null, false);
                control.Caption = popup;
                control.Bar.Name = popup.Replace("&", "");
            }
            foreach (string name in new[] { "Standard", "Code Window", "Project", "Solution", "Stub Project", "Project Node" })
                Add(name, MsoBarPosition.msoBarPopup, null, false);
        }

        public CommandBarStandIn get_Item(object index)
        {
            if (index is int)
                return Bars[(int)index - 1];
            foreach (var bar in Bars)
                if (bar.Name == (string)index)
                    return bar;
            throw new System.ArgumentException("No command bar named '" + index + "'");
        }

        public CommandBarStandIn Add(object name, object position, object menuBar, object temporary)
        {
            // The menuBar and temporary arguments are ignored here; in Visual Studio a temporary
            // bar is not kept after the session ends.
            var bar = new CommandBarStandIn((string)name, null);
            bar.Position = position is MsoBarPosition ? (MsoBarPosition)position : MsoBarPosition.msoBarTop;
            bar.IsToolbar = bar.Position != MsoBarPosition.msoBarPopup && Bars.Count > 0;
            Bars.Add(bar);
            return bar;
        }

        public int Count { get { return Bars.Count; } }

        public IEnumerator GetEnumerator()
        {
            foreach (var bar in Bars.ToArray())
                yield return bar.Com;
        }
    }

    public partial class CommandBarStandIn : StandInObject
    {
        public string Name { get; set; }
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool IsToolbar;
        public bool Deleted;
        public readonly CommandBarPopupStandIn Popup;
        public readonly CommandBarControlsStandIn ControlList;

        public CommandBarStandIn(string name, CommandBarPopupStandIn popup) : base(typeof(CommandBar))
        {
            Name = name;
            Popup = popup;
            Enabled = true;
            ControlList = new CommandBarControlsStandIn(this);
        }

        public CommandBarControlsStandIn Controls { get { return ControlList; } }

        /// <summary>For the bar of a popup, the popup control that opens it.</summary>
        public object Parent { get { return Popup == null ? null : Popup.Com; } }

        /// <summary>
        /// Deleting only marks the bar, so it stays in Bars and get_Item still finds it, whereas
        /// Visual Studio removes a deleted bar from the collection.
        /// </summary>
        public void Delete()
        {
            Deleted = true;
        }
    }

    public partial class CommandBarControlsStandIn : StandInObject
    {
        public readonly List<CommandBarControlStandIn> Items = new List<CommandBarControlStandIn>();
        private readonly CommandBarStandIn mBar;

        public CommandBarControlsStandIn(CommandBarStandIn bar) : base(typeof(CommandBarControls))
        {
            mBar = bar;
        }

        public int Count { get { return Items.Count; } }

        public CommandBarControlStandIn Add(object type, object id, object parameter, object before, object temporary)
        {
            CommandBarControlStandIn control;
            // Any control type other than a popup becomes a button here, and id and parameter are
            // ignored.
            if (type is MsoControlType && (MsoControlType)type == MsoControlType.msoControlPopup)
                control = new CommandBarPopupStandIn();
            else
                control = new CommandBarButtonStandIn(null);
            Insert(control, before);
            return control;
        }

        /// <summary>Puts a control at a 1-based position (the end when none is given).</summary>
        public void Insert(CommandBarControlStandIn control, object before)
        {
            control.ParentBar = mBar;
            int position = before is int ? (int)before : Items.Count + 1;
            Items.Insert(System.Math.Max(0, System.Math.Min(Items.Count, position - 1)), control);
        }

        public CommandBarControlStandIn get_Item(object index)
        {
            if (index is int)
                return Items[(int)index - 1];
            // A caption that matches no control gives null here, where Visual Studio throws.
            return Items.Find(c => c.Caption == (string)index);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var control in Items.ToArray())
                yield return control.Com;
        }
    }

    public abstract partial class CommandBarControlStandIn : StandInObject
    {
        public CommandBarStandIn ParentBar;

        protected CommandBarControlStandIn(params System.Type[] interfaces) : base(interfaces) { Visible = true; Enabled = true; }

        public string Caption { get; set; }
        public string TooltipText { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public abstract MsoControlType Type { get; }
        public int Index { get { return ParentBar.ControlList.Items.IndexOf(this) + 1; } }
        public CommandBarStandIn Parent { get { return ParentBar; } }

        public void Delete(object temporary)
        {
            ParentBar.ControlList.Items.Remove(this);
        }
    }

    public partial class CommandBarButtonStandIn : CommandBarControlStandIn
    {
        public readonly CommandStandIn Command;

        public CommandBarButtonStandIn(CommandStandIn command) : base(typeof(CommandBarButton), typeof(CommandBarControl))
        {
            Command = command;
        }

        public MsoButtonStyle Style { get; set; }
        public override MsoControlType Type { get { return MsoControlType.msoControlButton; } }
    }

    public partial class CommandBarPopupStandIn : CommandBarControlStandIn
    {
        public readonly CommandBarStandIn Bar;

        public CommandBarPopupStandIn() : base(typeof(CommandBarPopup), typeof(CommandBarControl))
        {
            Bar = new CommandBarStandIn(null, this);
        }

        public CommandBarStandIn CommandBar { get { return Bar; } }
        public CommandBarControlsStandIn Controls { get { return Bar.ControlList; } }
        public override MsoControlType Type { get { return MsoControlType.msoControlPopup; } }
    }
}
