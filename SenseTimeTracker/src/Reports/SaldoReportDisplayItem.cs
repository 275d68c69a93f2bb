/*
 * Panel item that draws one month's saldo report. It shows a bold month title, a row for each task
 * category with its hours, and a closing line with total, required, overtime and saldo hours.
 * CategoryTotals must be set before rendering, because both its setter and OnRender read its
 * count.
 */
using System.Collections.Generic;
using System.Drawing;

using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.Misc;

namespace SenseTimeTracker.Reports {
	public class SaldoReportDisplayItem : CommonSenseDisplayPanelItem {
		public class CategoryTotalValuePair {
			private Category taskCategory;
			public Category TaskCategory {
				get { return this.taskCategory; }
				set { this.taskCategory = value; }
			}
			private System.TimeSpan categoryTotal;
			public System.TimeSpan CategoryTotal {
				get { return this.categoryTotal; }
				set { this.categoryTotal = value; }
			}
		}
		
		private Dictionary<System.Guid, CategoryTotalValuePair> categoryTotals;
		public Dictionary<System.Guid, CategoryTotalValuePair> CategoryTotals {
			get { return this.categoryTotals; }
			set { this.categoryTotals = value;
			      // Rows are the title, one per category and the totals line, at 26 pixels each,
			      // so three categories give (3 + 2) * 26 = 130.
			      this.Height = ((value.Count + 2)*26); } 
		}
		
		System.DateTime date;
		public System.DateTime Date {
			get { return this.date; }
			set { this.date = value; }
		}

		System.TimeSpan total = System.TimeSpan.Zero;
		public System.TimeSpan Total {
			get { return total; }
			set { total = value; }
		}

		System.TimeSpan required = System.TimeSpan.Zero;
		public System.TimeSpan Required {
			get { return required; }
			set { required = value; }
		}
		
		System.TimeSpan overtime = System.TimeSpan.Zero;
		public System.TimeSpan Overtime {
			get { return overtime; }
			set { overtime = value; }
		}
		
		System.TimeSpan saldo = System.TimeSpan.Zero;
		public System.TimeSpan Saldo {
			get { return saldo; }
			set { saldo = value; }
		}
		
		public override void OnRender(Graphics g) {
			int line = 0;
			
			DisplayInfo(g, line, categoryTotals.Count + 2, date.ToString("MMMM yyyy"), null);
			line++;
			
			foreach (System.Guid taskCategoryId in categoryTotals.Keys) {
				CategoryTotalValuePair ctvp = categoryTotals[taskCategoryId];
				// A category whose id is the unknown-category id shows the localized undefined
				// label instead of its name; rows appear in the dictionary's enumeration order.
				DisplayInfo(g, line, categoryTotals.Count + 2, ctvp.TaskCategory.Id == DatabaseManager.UnknownTaskCategoryId ? Properties.Resources.UndefinedTaskCategory : ctvp.TaskCategory.Name, ctvp.CategoryTotal);
				line++;
			}
			DisplayInfo(g, line, categoryTotals.Count + 2, 
			            string.Format(Properties.Resources.ReportTotalFormat, total.TotalHours, required.TotalHours, overtime.TotalHours, saldo.TotalHours), 
			            null);

			base.OnRender(g);
		}
		
		private void DisplayInfo(Graphics g, int line, int rows, string label, System.TimeSpan? timeSpan) {
			using (System.Drawing.Brush brush = new SolidBrush(Color.Black)) {
				using (System.Drawing.Brush redBrush = new SolidBrush(Color.Red)) {
					
					using (Font font = new Font("Helvetica Neue OTS", line == 0 ? 9 : 7, line == 0 ? FontStyle.Bold : FontStyle.Regular)) {
						SizeF size = g.MeasureString(label, font);
						g.DrawString(label, font, brush, 
						             ClientRectangle.Left + 8, 
						             ClientRectangle.Top + (((ClientRectangle.Height * ((line * 2) + 1)) / rows / 2) - size.Height/2));
						
						if (timeSpan != null) {
							System.TimeSpan ts = (System.TimeSpan)timeSpan;
							string s = ts.TotalHours.ToString();
							size = g.MeasureString(s, font);
							// Negative hour totals are drawn in red, and all others in black.
							g.DrawString(s, font, ts.TotalHours >= 0 ? brush : redBrush, 
							             ClientRectangle.Right - 8 - size.Width, 
							             ClientRectangle.Top + (((ClientRectangle.Height * ((line * 2) + 1)) / rows / 2) - size.Height/2));
						}
					}
				}
			}
		}
	}
}
