// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft input panel (on-screen keyboard)
// of a Windows Mobile device. This machine has a real keyboard and no soft input panel, so the
// panel is never enabled and the visible desktop is the screen's working area.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        public InputPanel(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        /// <summary>There is no soft keyboard here, so it is never shown.</summary>
        public bool Enabled
        {
            get { return false; }
        }

        /// <summary>The part of the screen not covered by the soft keyboard: all of it.</summary>
        public Rectangle VisibleDesktop
        {
            get { return Screen.PrimaryScreen.WorkingArea; }
        }

        /// <summary>Raised when the soft keyboard is shown or hidden, which never happens here.</summary>
        public event EventHandler EnabledChanged
        {
            add { }
            remove { }
        }
    }
}
