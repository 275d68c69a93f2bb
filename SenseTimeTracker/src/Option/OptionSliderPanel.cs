/*
 * Lets the user edit the default start time, final time and daily working time, stored in the
 * Persistance settings singleton. The constructor builds the three time items once and wires their
 * change handlers. Bind fills the items from the stored settings and adds them to the list
 * control. Each handler writes its value back through a Persistance setter that calls Serialize,
 * so every change rewrites the settings file. The start and final handlers keep the start time of
 * day no later than the final time of day.
 */
using System;
using StedySoft.SenseSDK;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Option
{
    public class OptionSliderPanel : SenseTimeTracker.Main.SliderPanel
    {
        /// <summary>
        /// These items are created once in the constructor and reused by each Bind call, which only
        /// refreshes their values.
        /// </summary>
        SensePanelDateTimeItem defaultStartTimeItem;
        SensePanelDateTimeItem defaultFinalTimeItem;
        SensePanelDateTimeItem defaultDailyWorkingTimeItem;

        public OptionSliderPanel(System.Windows.Forms.Form form)
            : base(form, "OptionSmallIcon.png", "OptionLargeIcon.png")
        {
            defaultStartTimeItem = new SensePanelDateTimeItem();
            defaultStartTimeItem.LabelText = String.Format("{0}:", Resources.DefaultStartTimeLabel);
            defaultStartTimeItem.DisplayStyle = SensePanelDateTimeItem.Style.Time;
            defaultStartTimeItem.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(defaultStartTimeItem_OnDateTimeChanged);
            defaultStartTimeItem.ShowSeparator = true;

            defaultFinalTimeItem = new SensePanelDateTimeItem();
            defaultFinalTimeItem.LabelText = String.Format("{0}:", Resources.DefaultFinalTimeLabel);
            defaultFinalTimeItem.DisplayStyle = SensePanelDateTimeItem.Style.Time;
            defaultFinalTimeItem.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(defaultFinalTimeItem_OnDateTimeChanged);
            defaultFinalTimeItem.ShowSeparator = true;

            defaultDailyWorkingTimeItem = new SensePanelDateTimeItem();
            defaultDailyWorkingTimeItem.LabelText = String.Format("{0}:", Resources.DefaultDailyWorkingTimeLabel);
            defaultDailyWorkingTimeItem.DisplayStyle = SensePanelDateTimeItem.Style.Time;
            defaultDailyWorkingTimeItem.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(defaultDailyWorkingTimeItem_OnDateTimeChanged);
            defaultDailyWorkingTimeItem.ShowSeparator = true;
        }

        /// <summary>
        /// Keeps start no later than final time by snapping start to the final time; only the time
        /// of day is compared.
        /// </summary>
        void defaultStartTimeItem_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            // Compares the newly picked value with the final item's current value. For example,
            // picking 18:00 while the final time is 17:00 sets the start item to 17:00.
            if (DateTime.TimeOfDay > defaultFinalTimeItem.DateTime.TimeOfDay)
                defaultStartTimeItem.DateTime = defaultFinalTimeItem.DateTime;

            // Stores the item's value rather than the event argument, so a start time that was
            // snapped is what gets saved.
            Persistance.Instance.DefaultStartTime = defaultStartTimeItem.DateTime;
        }

        /// <summary>
        /// Keeps final time no earlier than start time, mirroring the start handler.
        /// </summary>
        void defaultFinalTimeItem_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            // For example, picking 08:00 while the start time is 09:00 moves the final item to
            // 09:00, and 09:00 is then stored.
            if (DateTime.TimeOfDay < defaultStartTimeItem.DateTime.TimeOfDay)
                defaultFinalTimeItem.DateTime = defaultStartTimeItem.DateTime;

            Persistance.Instance.DefaultFinalTime = defaultFinalTimeItem.DateTime;
        }

        void defaultDailyWorkingTimeItem_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            // The picker shows a clock time, so its time of day is taken as the duration, e.g.
            // 08:30 means 8.5 hours.
            Persistance.Instance.DefaultDailyWorkingTime = DateTime.TimeOfDay;
        }

        public override String Name
        {
            get { return Resources.PanelOptionsName; }
        }

        public override void Bind(SenseListControl senseListControl)
        {
            base.Bind(senseListControl);

            // The stored values are put into the items before the items are added to the list.
            defaultStartTimeItem.DateTime = Persistance.Instance.DefaultStartTime;
            defaultFinalTimeItem.DateTime = Persistance.Instance.DefaultFinalTime;
            // The duration is shown as a time on today's date so the time picker can edit it.
            defaultDailyWorkingTimeItem.DateTime = DateTime.Now.Date + Persistance.Instance.DefaultDailyWorkingTime;

            // The items are added in a fixed order: start time, final time, then daily working
            // time.
            senseListControl.AddItem(defaultStartTimeItem);
            senseListControl.AddItem(defaultFinalTimeItem);
            senseListControl.AddItem(defaultDailyWorkingTimeItem);
        }
    }
}
