/*
 * A minimal ISenseListItem that a SenseListControl can host. Focus changes toggle selection and
 * raise RequestAction with "INVALIDATE" so subscribers can redraw the item. By default it paints
 * only a gray line along the bottom edge of its ClientRectangle; subclasses override OnRender and
 * OnResize for their own drawing. Mouse and handle callbacks do nothing, Children is always null,
 * and Enabled is always true.
 */
using System;
using System.Drawing;
using static StedySoft.SenseSDK.SenseListControl;

namespace SenseTimeTracker.CommonSenseControls
{
    public class CommonSenseDisplayPanelItem : ISenseListItem
    {
        #region Fields

        protected bool selected;

        protected bool displaySeparator = true;

        /// <summary>
        /// Each instance gets a distinct default name from a new GUID unless Name is assigned.
        /// </summary>
        protected string name = System.Guid.NewGuid().ToString();

        protected bool visible = true;

        #endregion

        private int height;

        public CommonSenseDisplayPanelItem()
        {
            // The private empty handler can't be removed from outside, so RequestAction always has
            // a subscriber for this instance.
            this.RequestAction += new RequestActionHandler(CommonSenseDisplayPanelItem_RequestAction);
        }

        private void CommonSenseDisplayPanelItem_RequestAction(ISenseListItem sender, RequestActionEventArgs e)
        {
        }
        #region ISenseListItem

        #region Events

        public event RequestActionHandler RequestAction;
        public event RequestParentHandler RequestParent;

        #endregion

        #region Properties

        public bool DisplaySeparator
        {
            get { return displaySeparator; }
            set { displaySeparator = value; }
        }

        public bool IsSelected
        {
            get { return selected; }
        }

        #endregion
        public System.Collections.Generic.List<ISenseListItem> Children
        {
            // Always null, and assignments are ignored, so callers walking children must handle
            // null.
            get { return null; }
            set { }
        }

        public Rectangle ClientRectangle { get; set; }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int Index { get; set; }

        /// <summary>
        /// Selection changes appearance, so both focus handlers ask subscribers to redraw.
        /// </summary>
        public void OnGotFocus(int x, int y)
        {
            this.selected = true;

            this.UpdateItem();
        }

        public void OnHandleCreated()
        {
        }

        public void OnHandleDisposed()
        {
        }

        public void OnLostFocus(int x, int y)
        {
            this.selected = false;

            this.UpdateItem();
        }

        private void UpdateItem()
        {
            if (RequestAction != null)
            {
                RequestAction(this, new RequestActionEventArgs(@"INVALIDATE"));
            }
        }

        public void OnMouseDown(int x, int y, ref bool cancel)
        {
        }

        public void OnMouseMove(int x, int y)
        {
        }

        public void OnMouseUp(int x, int y)
        {
        }

        public virtual void OnRender(Graphics g)
        {
            using (Pen p = new Pen(Color.Gray))
            {
                // Rectangle.Bottom is Y plus Height, so the line falls on the first row just below
                // the item's area.
                g.DrawLine(p, this.ClientRectangle.Left, this.ClientRectangle.Bottom, this.ClientRectangle.Right, this.ClientRectangle.Bottom);
            }
        }

        public virtual void OnResize()
        {
        }

        public object Tag { get; set; }

        public int Width { get; set; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Always reports enabled; assignments are ignored.
        /// </summary>
        public bool Enabled { get { return true; } set { } }

        #endregion
    }
}
