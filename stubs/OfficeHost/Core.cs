// Stand-in for the Office command bars (Microsoft.Office.Core), not the real host: only the
// types and members the Outlook add-in and its example host call, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarTop }
    public enum MsoControlType { msoControlButton }
    public enum MsoButtonStyle { msoButtonCaption, msoButtonIconAndCaption }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars : IEnumerable
    {
        private List<CommandBar> bars = new List<CommandBar>();

        /// <summary>
        /// Position, MenuBar and Temporary are ignored in this stub and the bar is only appended,
        /// whereas Office uses Position to place the new bar.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar { Name = (string)Name };
            bars.Add(bar);
            return bar;
        }

        public CommandBar this[object Index]
        {
            get { return bars.Find(bar => bar.Name == (string)Index) ?? throw new ArgumentException("No command bar " + Index); }
        }

        public IEnumerator GetEnumerator() { return bars.GetEnumerator(); }
    }

    public class CommandBar
    {
        public string Name;
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; } = new CommandBarControls();
    }

    public class CommandBarControls : IEnumerable
    {
        private List<CommandBarControl> controls = new List<CommandBarControl>();

        /// <summary>Adds a button; Id is the given built-in id, else 1 as for custom controls.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarButton button = new CommandBarButton { Id = Id is int ? (int)Id : 1 };
            controls.Add(button);
            return button;
        }

        /// <summary>One-based, as in Office.</summary>
        public CommandBarControl this[object Index]
        {
            get { return controls[(int)Index - 1]; }
        }

        public IEnumerator GetEnumerator() { return controls.GetEnumerator(); }
    }

    public class CommandBarControl
    {
        public int Id { get; internal set; }
        public string Tag { get; set; }
        public string Caption { get; set; }
        public string TooltipText { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style { get; set; }
        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Does what a user's click does.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            if (Click != null)
                Click(this, ref cancelDefault);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        /// <summary>
        /// Always null in this stub, whereas in Office a popup's CommandBar holds the controls of
        /// its submenu.
        /// </summary>
        public CommandBar CommandBar { get; }
    }
}
