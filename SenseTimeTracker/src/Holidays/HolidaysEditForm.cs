/*
 * Edit form for a single Calendar.Holiday, shown as a SenseSDK list of rows. The first row is a
 * summary showing the name and the computed date, followed by editors for name, type, date,
 * weekday, repeat count and utilisation. Each editor's change handler writes straight into the
 * Holiday object the form holds, and the date-affecting handlers recompute the summary's date
 * text. The caller must assign Holiday before the form loads, because OnLoad calls Bind, which
 * reads every value from it. The selected type decides whether the weekday and count editors are
 * enabled.
 */
namespace SenseTimeTracker.Holidays {
	using System;
	using System.Reflection;
	
	using SenseTimeTracker.CommonSenseControls;
	using SenseTimeTracker.Misc;
	using SenseTimeTracker.Properties;


	/// <summary>
	/// Summary description for HolidaysEditForm.
	/// </summary>
	public class HolidaysEditForm : CommonSenseForm {
		#region Private Members
		
		/// <summary>
		/// The form edits this object in place and keeps no copy, so every change reaches the
		/// caller's object immediately.
		/// </summary>
		private Calendar.Holiday holiday;
		/// <summary>
		/// Summary row: its primary text mirrors the name and its secondary text shows the
		/// holiday's computed date.
		/// </summary>
		private StedySoft.SenseSDK.SensePanelItem holidayItem;
		private StedySoft.SenseSDK.SensePanelTextboxItem holidayNameItem;
		private StedySoft.SenseSDK.SensePanelComboItem holidayTypeItem;
		private StedySoft.SenseSDK.SensePanelDateTimeItem holidayDateItem;
		private StedySoft.SenseSDK.SensePanelComboItem holidayWeekdayItem;
		private StedySoft.SenseSDK.SensePanelNumericItem holidayCountItem;
		private StedySoft.SenseSDK.SensePanelNumericItem holidayUtilisationItem;

		#endregion 

		#region Public Members

		public Calendar.Holiday Holiday {
			get { return holiday; }
			set { holiday = value; }
		}

		#endregion

		public HolidaysEditForm() {
			InitializeComponent();

			holidayItem = new StedySoft.SenseSDK.SensePanelItem();
			{
				holidayItem.PrimaryText = string.Empty;
				holidayItem.SecondaryText = string.Empty;
				holidayItem.ShowSeparator = true;
			}
			
			holidayNameItem = new StedySoft.SenseSDK.SensePanelTextboxItem();
			{
				holidayNameItem.LabelText = string.Format("{0}:", Resources.NameLabel);
				holidayNameItem.Text = string.Empty;
				// Limits the name to the length DatabaseManager defines for holiday names.
				holidayNameItem.MaxLength = DatabaseManager.MaxHolidayNameLength;
				holidayNameItem.ShowSeparator  = true;
				holidayNameItem.TextChanged += holidayNameItem_TextChanged;
			}
			
			holidayTypeItem = new StedySoft.SenseSDK.SensePanelComboItem();
			{
				holidayTypeItem.LabelText = string.Format("{0}:", Resources.TypeLabel);
				holidayTypeItem.ShowSeparator = true;
				holidayTypeItem.OnSelectedValueChanged += holidayTypeItem_OnSelectedValueChanged;
			
				// Each HolidayType value is paired with its display text from
				// EnumExtension.GetValues. The text becomes the shown label and the enum value
				// becomes the item value, which the type handler casts back.
				foreach (var kvp in EnumExtension.GetValues(typeof(Calendar.Holiday.HolidayType))) {
					holidayTypeItem.Items.Add(new StedySoft.SenseSDK.SensePanelComboItem.Item(kvp.Value, kvp.Key));
				}
			}
			
			holidayDateItem = new StedySoft.SenseSDK.SensePanelDateTimeItem();
			{
				holidayDateItem.LabelText = string.Format("{0}:", Resources.DateLabel);
				holidayDateItem.DisplayStyle = StedySoft.SenseSDK.SensePanelDateTimeItem.Style.Date;
				holidayDateItem.ShowSeparator = true;
				holidayDateItem.OnDateTimeChanged += holidayDateItem_OnDateTimeChanged;
			}
			
			holidayWeekdayItem = new StedySoft.SenseSDK.SensePanelComboItem();
			{
				holidayWeekdayItem.LabelText = string.Format("{0}:", Resources.WeekdayLabel);
				holidayWeekdayItem.ShowSeparator = true;
				// Starts disabled; only the Easter-related and date-related types enable it.
				holidayWeekdayItem.Enabled = false;
				holidayWeekdayItem.OnSelectedValueChanged += holidayWeekdayItem_OnSelectedValueChanged;

				String dayName;
				// Reflection over DayOfWeek's public static fields yields its seven members. Each
				// member is labelled with the current culture's day name and stored as its
				// DayOfWeek value.
				foreach (FieldInfo field in typeof(DayOfWeek).GetFields(BindingFlags.Public | BindingFlags.Static)) {
					dayName = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName((System.DayOfWeek)field.GetValue(null));
				
					holidayWeekdayItem.Items.Add(new StedySoft.SenseSDK.SensePanelComboItem.Item(dayName, (System.DayOfWeek)field.GetValue(null)));
				}
			}
			
			holidayCountItem = new StedySoft.SenseSDK.SensePanelNumericItem();
			{
				holidayCountItem.PrimaryText = string.Format("{0}:", Resources.RepeatCountLabel);
				holidayCountItem.ShowSeparator = true;
				holidayCountItem.Enabled = false;
				holidayCountItem.OnValueChanged += holidayCountItem_OnValueChanged;
			}
			
			holidayUtilisationItem = new StedySoft.SenseSDK.SensePanelNumericItem();
			{
				holidayUtilisationItem.PrimaryText = string.Format("{0}:", Resources.UtilisationLabel);
				holidayUtilisationItem.ShowSeparator = true;
				// Utilisation is limited to the range 0 through 100.
				holidayUtilisationItem.Maximum = 100;
				holidayUtilisationItem.Minimum = 0;		
				holidayUtilisationItem.OnValueChanged += holidayUtilisationItem_OnValueChanged;
			}
				
			senseListCtrl.AddItem(holidayItem);
			senseListCtrl.AddItem(holidayNameItem);
			senseListCtrl.AddItem(holidayTypeItem);
			senseListCtrl.AddItem(holidayDateItem);
			senseListCtrl.AddItem(holidayWeekdayItem);
			senseListCtrl.AddItem(holidayCountItem);
			senseListCtrl.AddItem(holidayUtilisationItem);

			senseHeaderCtrl.Text = Resources.HolidayHeader;

			// Turns on SenseSDK's soft input panel handling for the list's window handle.
			StedySoft.SenseSDK.SIP.Enable(senseListCtrl.Handle);
		}

		#region Event Handling

		/// <summary>
		/// Only the month and day are stored on the holiday; the picked year is used only to
		/// compute the summary date.
		/// </summary>
		private void holidayDateItem_OnDateTimeChanged(object Sender, DateTime DateTime) {
			holiday.Month = DateTime.Month;
			holiday.Day = DateTime.Day;

			holidayItem.SecondaryText = holiday.Date(DateTime.Year).ToShortDateString();
		}

		/// <summary>
		/// The count feeds the holiday's date rule, so the summary is recomputed with Date(0) after
		/// each change; the weekday handler below does the same.
		/// </summary>
		private void holidayCountItem_OnValueChanged(object Sender, int Value) {
			holiday.Count = Value;
			holidayItem.SecondaryText = holiday.Date(0).ToShortDateString();
		}

		private void holidayWeekdayItem_OnSelectedValueChanged(object Sender, object Value) {
			holiday.DayOfWeek = (DayOfWeek)Value;
			holidayItem.SecondaryText = holiday.Date(0).ToShortDateString();
		}

		/// <summary>
		/// Stores the type, then enables or disables the dependent editors. FixedDate disables
		/// both, while EasterRelated and DateRelated enable both, and EasterRelated also moves the
		/// date picker to Calendar.Easter(0).
		/// </summary>
		private void holidayTypeItem_OnSelectedValueChanged(object Sender, object Value) {
			holiday.Type = (Calendar.Holiday.HolidayType)Value;

			switch ((Calendar.Holiday.HolidayType)Value) {
				case Calendar.Holiday.HolidayType.FixedDate:
					holidayWeekdayItem.Enabled = false;
					holidayCountItem.Enabled = false;
					break;
				case Calendar.Holiday.HolidayType.EasterRelated:
					holidayWeekdayItem.Enabled = true;
					holidayCountItem.Enabled = true;

					holidayDateItem.DateTime = Calendar.Easter(0);
					break;
				case Calendar.Holiday.HolidayType.DateRelated:
					holidayWeekdayItem.Enabled = true;
					holidayCountItem.Enabled = true;
	
				break;
			}
			
			// Refreshed after the switch so the summary reflects the newly chosen type.
			holidayItem.SecondaryText = holiday.Date(0).ToShortDateString();
		}
		
		/// <summary>
		/// Keeps the stored name and the summary title in step with every keystroke.
		/// </summary>
		private void holidayNameItem_TextChanged(object sender, EventArgs e) {
			holiday.Name = holidayNameItem.Text;
			holidayItem.PrimaryText = holidayNameItem.Text;
		}

		private void holidayUtilisationItem_OnValueChanged(object Sender, int Value) {
			holiday.Utilisation = Value;
		}

		#endregion

		#region Base CommonSenseForm overrides

		/// <summary>
		/// Binding happens on load rather than in the constructor, because Holiday can only be
		/// assigned after construction has finished.
		/// </summary>
		protected override void OnLoad(EventArgs e) {
			Bind();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
			base.OnClosing(e);
		}

		#endregion

		/// <summary>
		/// Copies every holiday value into its editor, including weekday and count even when those
		/// editors are disabled. Utilisation is cast to int, which drops any fraction.
		/// </summary>
		void Bind() {
			holidayItem.PrimaryText = holiday.Name;
			holidayItem.SecondaryText = holiday.Date(0).ToShortDateString();
			
			holidayNameItem.Text = holiday.Name;
			
			holidayTypeItem.SelectedValue = holiday.Type;
			holidayDateItem.DateTime = holiday.Date(0);
			holidayWeekdayItem.SelectedValue = holiday.DayOfWeek;
		
			holidayCountItem.Value = holiday.Count;
			holidayUtilisationItem.Value = (int)holiday.Utilisation;
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// HolidaysEditForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Name = "HolidaysEditForm";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
