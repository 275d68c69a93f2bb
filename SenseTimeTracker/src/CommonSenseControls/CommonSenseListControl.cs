namespace SenseTimeTracker.CommonSenseControls {
	using StedySoft.SenseSDK;

	/// <summary>
	/// common SenseControl list control, for Smartphone
	/// </summary>
	public class CommonSenseListControl : SenseListControl {
		// returns selected list item
		public SenseListControl.ISenseListItem SelectedItem {
			// Returns the first selected item of CommonSenseDisplayPanelItem type; other item
			// types are never returned.
			get {
				for(int i = 0; i < Count; i++) {
					CommonSenseDisplayPanelItem tmp = this[i] as CommonSenseDisplayPanelItem;
					if (tmp != null && tmp.IsSelected) return tmp;
				}
				return null;
			}
		}
	}
}
