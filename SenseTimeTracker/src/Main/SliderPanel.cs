/*
 * Base class for each panel the main form's slider can show: a subclass supplies Name and may fill
 * the menu fields, and this class loads the panel's small and large icons from embedded resources.
 * The main form adds SmallIcon to the slider, draws LargeIcon on its sliding overlay, calls Bind
 * to hand over the shared list control, and forwards list expand and collapse events to the two
 * handlers here.
 */
using System.Reflection;
using System.IO;
using System.Drawing;
using StedySoft.SenseSDK.DrawingCE;

namespace SenseTimeTracker.Main
{
    public abstract class SliderPanel
    {

        #region Fields
        /// <summary>
        /// Set by Bind and used again by the collapse handler to rebuild the same list.
        /// </summary>
        protected StedySoft.SenseSDK.SenseListControl senseListControl;
        /// <summary>
        /// Stays null unless a subclass sets it; the main form then attaches no menu for this
        /// panel.
        /// </summary>
        protected System.Windows.Forms.MenuItem menuItem;
        protected System.Windows.Forms.ContextMenu contextMenu;

        private MemoryStream smallIconMemoryStream;
        private Image largeIconImage;
        private DaldaLix.Imaging.IImage largeIconImagingImage;

        /// <summary>
        /// A single imaging factory shared by every panel, created when the class is first used.
        /// </summary>
        private static DaldaLix.Imaging.IImagingFactory factory = DaldaLix.Imaging.CreateFactory();

        protected System.Windows.Forms.Form ownedForm;
        #endregion

        public abstract string Name
        {
            get;
        }
        public MemoryStream SmallIcon
        {
            get
            {
                return smallIconMemoryStream;
            }
        }
        public Image LargeIcon
        {
            get
            {
                return largeIconImage;
            }
        }
        public DaldaLix.Imaging.IImage LargeImage
        {
            get
            {
                return largeIconImagingImage;
            }
        }
        public System.Windows.Forms.MenuItem Menu
        {
            get
            {
                return menuItem;
            }
        }
        public System.Windows.Forms.ContextMenu ContextMenu
        {
            get
            {
                return contextMenu;
            }
        }

        public SliderPanel(System.Windows.Forms.Form form, string smallIconName, string largeIconName)
        {
            #region Load resources and store / prepare them
            ownedForm = form;
            Assembly assembly = Assembly.GetExecutingAssembly();

            // The resources are copied into memory streams, since the slider and the imaging
            // factory read their buffers; a name that is not embedded under
            // SenseTimeTracker.Resources throws here.
            smallIconMemoryStream = new MemoryStream();
            assembly.GetManifestResourceStream("SenseTimeTracker.Resources." + smallIconName).CopyTo(smallIconMemoryStream);

            // The large icon is read twice: once as a Bitmap for drawing on the overlay, and once
            // more from a second stream below for the IImage.
            largeIconImage = new Bitmap(assembly.GetManifestResourceStream("SenseTimeTracker.Resources." + largeIconName));

            MemoryStream largeIconMemoryStream = new MemoryStream();
            assembly.GetManifestResourceStream("SenseTimeTracker.Resources." + largeIconName).CopyTo(largeIconMemoryStream);
            largeIconImagingImage = DaldaLix.Imaging.LoadImageFromStream(largeIconMemoryStream, factory);
            #endregion
        }

        public void senseListCtrl_OnHideItemChildren(StedySoft.SenseSDK.SenseListControl.ISenseListItem Sender)
        {
            // Collapsing an item saves the persisted state and then rebuilds the list from the
            // start.
            Misc.Persistance.Instance.Serialize();
            Bind(senseListControl);
        }

        public void senseListCtrl_OnShowItemChildren(StedySoft.SenseSDK.SenseListControl.ISenseListItem Sender)
        {
            // Expanding an item only calls the filter hook, which does nothing unless a subclass
            // overrides it.
            BindFilter();


        }
        public virtual void BindFilter()
        {
        }

        public virtual void  Bind(StedySoft.SenseSDK.SenseListControl senseListControl)
        {
            // The control is stored before it is cleared, so the collapse handler can rebind the
            // same list later.
            this.senseListControl  = senseListControl;
            senseListControl.Clear();
        }

    }
}
