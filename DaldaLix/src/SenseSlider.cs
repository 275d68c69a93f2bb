/*
 * Draws a horizontal icon strip with a rounded selector that the user drags or taps to pick an
 * icon, and a panel that darkens what lies beneath it. SenseSlider keeps three off-screen bitmaps:
 * the full bar (background gradient plus icons), the selector face, and the whole-control
 * composite. Property setters and icon edits set recreate flags, so the next paint rebuilds only
 * what changed. Layout numbers come from UpdateValues, which must run before GetSliderPosForIndex
 * whenever icon count, size, spacing or width change. Mouse handlers move currentSliderPos, which
 * sets both the selector's x and the bar's scroll offset, and snap it to the nearest icon on
 * release. TransparentPanel copies what lies beneath it on each UpdateTransparency, blends that
 * copy with black by Alpha, and paints its own content over it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DaldaLix
{
	public class SenseSlider : System.Windows.Forms.Control, IDisposable
	{

		#region User Defined Controls

		private Color fBorderBaseColor = Color.FromArgb(235, 235, 235);
		private Color fDarkBaseColor = Color.Silver;
		private Color fDarkSliderColor = Color.FromArgb(35, 35, 35);
		private Color fLightSliderColor = Color.Silver;
		/// <summary>
		/// Distance from the selector's left edge to the pointer at touch time, so dragging keeps
		/// that grip point under the finger instead of jumping the selector's edge to it.
		/// </summary>
		private int touchDistance = 0;
		/// <summary>
		/// Left x of the selector in control coordinates, kept within 0..maxSliderPos; Draw also
		/// uses it to work out how far the icon bar is scrolled.
		/// </summary>
		private int currentSliderPos = 0;
		private int maxSliderPos = 0;
		private int iconBarWidth = 0;
		/// <summary>
		/// How many pixels the icon bar can scroll; 0 when all icons fit in the control's width.
		/// </summary>
		private int maxIconBarOffset = 0;
		private int fSelectedIndex = 0;
		private int fIconSpacing = 25;
		private int fIconWidth = 56;
		private int fIconHeight = 56;

		/// <summary>
		/// One icon slot, e.g. 56 + 25 = 81 pixels with the default sizes.
		/// </summary>
		private int SliderWidth { get { return fIconWidth + fIconSpacing; } }
		/// <summary>
		/// Rows above the bar painted in BackColor, so the selector, which spans the full height,
		/// rises above the bar.
		/// </summary>
		private const int topSpacing = 12;
		private List<Imaging.IImage> fImgList = new List<Imaging.IImage>();

		// double buffers
		private bool doNotRedraw = false;
		/// <summary>
		/// Each buffer keeps its Graphics and the HDC taken by GetHdc until the buffer is rebuilt
		/// or disposed, so later drawing into it goes through BitBlt and the Imaging helpers on
		/// that HDC.
		/// </summary>
		private Bitmap offScreenBitmap = null;			Graphics offscreenG = null;		IntPtr offscreenHdc = IntPtr.Zero;
		private Bitmap barBuffer = null;				Graphics barG = null;			IntPtr barHdc = IntPtr.Zero;
		private Bitmap sliderSelectorBuffer = null;		Graphics sliderSelectorG = null;IntPtr sliderSelectorHdc = IntPtr.Zero;

		/// <summary>
		/// Set by RecreateBuffers and colour setters; Draw and DrawSelector check them and clear
		/// them after rebuilding.
		/// </summary>
		private bool recreateSliderbar = false;
		private bool recreateSelector = false;

		/// <summary>
		/// Set when a press lands off the selector, so a long enough drag from an icon can still
		/// turn into sliding.
		/// </summary>
		private bool tapAndHoldEnabled = false;
		private int mouseDownX = 0;
		private Imaging.IImagingFactory factory = null;

		public bool HapticFeedback
		{
			get { return fHapticFeedback; }
			set { fHapticFeedback = value; }
		}
		private bool fHapticFeedback = true;

		#region Public Properties

		/// <summary>
		/// The order matters: UpdateValues recomputes maxSliderPos, which GetSliderPosForIndex
		/// needs to place the selector for the new slot width.
		/// </summary>
		public int IconSpacing
		{
			get { return fIconSpacing; }
			set {
				fIconSpacing = value;
				UpdateValues();
				RecreateBuffers();
				currentSliderPos = GetSliderPosForIndex(fSelectedIndex);
				this.Invalidate();
			}
		}

		public Color BorderBaseColor
		{
			get
			{
				return fBorderBaseColor;
			}
			set
			{
				fBorderBaseColor = value;
				RecreateBuffers();
				this.Invalidate();
			}
		}

		public Color DarkBaseColor
		{
			get
			{
				return fDarkBaseColor;
			}
			set
			{
				fDarkBaseColor = value;
				RecreateBuffers();
				this.Invalidate();
			}
		}
		/// <summary>
		/// Only the selector buffer depends on this colour, so the bar buffer is kept.
		/// </summary>
		public Color DarkSliderColor
		{
			get
			{
				return fDarkSliderColor;
			}
			set
			{
				fDarkSliderColor = value;
				recreateSelector = true;
				this.Invalidate();
			}
		}
		public Color LightSliderColor
		{
			get
			{
				return fLightSliderColor;
			}
			set
			{
				fLightSliderColor = value;
				recreateSelector = true;
				this.Invalidate();
			}
		}
		/// <summary>
		/// Hides Control.BackColor so setting it also rebuilds the selector, whose buffer is filled
		/// with it; a set made through a Control reference bypasses this and leaves the old colour
		/// in the selector.
		/// </summary>
		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				recreateSelector = true;
				this.Invalidate();
			}
		}
		public int NoOfIcons
		{
			get
			{
				return fImgList.Count;
			}
		}
		/// <summary>
		/// Out-of-range values are ignored without raising SelectedIndexChanged.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return fSelectedIndex;
			}
			set
			{
				if ((value >= 0) && (value < NoOfIcons))
					SetSelectedIndex(value);
			}
		}
		public Size IconSize
		{
			get
			{
				return new Size(fIconWidth, fIconHeight);
			}
			set
			{
				fIconWidth = value.Width;
				fIconHeight = value.Height;
				UpdateValues();
				RecreateBuffers();
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// Only marks the buffers; the rebuild happens inside the next Draw.
		/// </summary>
		private void RecreateBuffers()
		{
			recreateSliderbar = true;
			recreateSelector = true;
		}
		#endregion

		#region Events
		#region SelectedIndexChanged

		public delegate void SelectedIndexChanged_EventHandler(object sender, EventArgs e);
		public event SelectedIndexChanged_EventHandler SelectedIndexChanged;
		/// <summary>
		/// Raised from SetSelectedIndex only when the index really changes.
		/// </summary>
		protected virtual void RaiseSelectedIndexChanged()
		{
			if (this.SelectedIndexChanged != null)
				this.SelectedIndexChanged(this, new EventArgs());
		}

		#endregion

		#region StartedSliding
		public delegate void StartedSliding_EventHandler(object sender, EventArgs e);
		public event StartedSliding_EventHandler StartedSliding;
		protected virtual void RaiseStartedSliding()
		{
			if (this.StartedSliding != null)
			{
				StartedSliding(this, new EventArgs());
			}
		}
		#endregion

		#region StoppedSliding
		public delegate void StoppedSliding_EventHandler(object sender, EventArgs e);
		public event StoppedSliding_EventHandler StoppedSliding;
		protected virtual void RaiseStoppedSliding()
		{
			if (this.StoppedSliding != null)
				this.StoppedSliding(this, new EventArgs());
		}
		#endregion

		#region OnSliding
		public delegate void OnSliding_EventHandler(object sender, OnSlidingEventArgs e);
		/// <summary>
		/// HoveredIndex is the icon nearest the selector's current position while dragging.
		/// </summary>
		public class OnSlidingEventArgs : EventArgs
		{
			public readonly int HoveredIndex;
			public OnSlidingEventArgs(int _hoveredIndex) { HoveredIndex = _hoveredIndex; }
		}
		public event OnSliding_EventHandler OnSliding;

		protected virtual void RaiseOnSliding(int hoveredIndex)
		{
			if (this.OnSliding != null)
				this.OnSliding(this, new OnSlidingEventArgs(hoveredIndex));
		}

		#endregion
		#endregion

		#endregion
		

		public SenseSlider()
		{
			this.InitializeComponent();
			this.fBorderBaseColor = Color.FromArgb(235, 235, 235);
			this.fDarkBaseColor = Color.Silver;
		}

		public void AddIcon(System.IO.MemoryStream stream)
		{
			// The imaging factory is created on first use and reused for later streams.
			if (factory == null) factory = Imaging.CreateFactory();
			fImgList.Add(Imaging.LoadImageFromStream(stream, factory));
			UpdateValues();
			RecreateBuffers();
			currentSliderPos = GetSliderPosForIndex(fSelectedIndex);
			this.Invalidate();
		}
		public void AddIcon(Imaging.IImage image)
		{
			fImgList.Add(image);
			UpdateValues();
			RecreateBuffers();
			currentSliderPos = GetSliderPosForIndex(fSelectedIndex);
			this.Invalidate();
		}
		public void RemoveIconAt(int index)
		{
			if ((index >= 0) && (index < NoOfIcons))
			{
				fImgList.RemoveAt(index);
				UpdateValues();
				// If the selected icon was removed, selection moves to the one before it, or stays on
				// the first; a selection after the removed icon moves down with its icon.
				if (fSelectedIndex > index || (fSelectedIndex == index && index > 0))
					SetSelectedIndex(fSelectedIndex - 1);
				// SetSelectedIndex already moves the selector when the selection changes; this
				// also places it when the selection stays but the icon count, and so the slot
				// positions, changed.
				currentSliderPos = GetSliderPosForIndex(fSelectedIndex);
				RecreateBuffers();
				this.Invalidate();
			}
		}

		/// <summary>
		/// A flag, not a counter: one EndUpdate resumes painting however many BeginUpdate calls
		/// came before.
		/// </summary>
		public void BeginUpdate()
		{
			doNotRedraw = true;
		}
		public void EndUpdate()
		{
			doNotRedraw = false;
			this.Invalidate();
		}

		/// <summary>
		/// With width 240 and 3 slots of 81: iconBarWidth 243, maxIconBarOffset 3, maxSliderPos
		/// 159. With 2 icons the bar (162) fits, so the offset becomes 0, the bar is stretched to
		/// 240 and maxSliderPos becomes 81, so the selector stops over the last icon.
		/// </summary>
		public void UpdateValues()
		{
			maxSliderPos = this.Width - SliderWidth;
			iconBarWidth = NoOfIcons * (fIconWidth + fIconSpacing);
			maxIconBarOffset = iconBarWidth - this.Width;
			if (maxIconBarOffset < 0)
			{
				maxIconBarOffset = 0;
				iconBarWidth = this.Width;
				maxSliderPos = (NoOfIcons - 1) * (fIconWidth + fIconSpacing);
			}
		}
		/// <summary>
		/// Adjusts brightness of color c1 by specified factor
		/// Specify 0 to 1.0 for darking the color
		/// Specify greater than 1 to brighten the color
		/// </summary>
		private Color AdjustBrightness(Color c1, float factor)
		{
			float red = (c1.R * factor > 255 ? 255 : c1.R * factor);
			float green = (c1.G * factor > 255 ? 255 : c1.G * factor);
			float blue = (c1.B * factor > 255 ? 255 : c1.B * factor);

			Color c2 = Color.FromArgb((int)red, (int)green, (int)blue);
			return c2;
		}
		/// <summary>
		/// A six-row border and then four horizontal bands; with r at top 0 and height 106, _height
		/// is 100: a gradient over rows 6–25, a solid band over 25–37, a gradient over 37–56,
		/// newTop moves to 55, a gradient over 55–92 and a solid fill over 92–106.
		/// </summary>
		private void DrawSliderBG(Graphics target, Rectangle r)
		{
			int _height = r.Height;
			Graphics g = target;
			Pen p1 = new Pen(fBorderBaseColor);
			Pen p2 = new Pen(fDarkBaseColor);
			Pen p3 = new Pen(AdjustBrightness(fDarkBaseColor, 0.75f));
			int oldTop = r.Top;
			// top border
			g.DrawLine(p2, r.Left, oldTop, r.Left + r.Width, oldTop);
			g.DrawLine(p1, r.Left, oldTop + 1, r.Left + r.Width, oldTop + 1);
			g.DrawLine(p1, r.Left, oldTop + 2, r.Left + r.Width, oldTop + 2);
			g.DrawLine(p2, r.Left, oldTop + 3, r.Left + r.Width, oldTop + 3);
			g.DrawLine(p3, r.Left, oldTop + 4, r.Left + r.Width, oldTop + 4);
			g.DrawLine(p2, r.Left, oldTop + 5, r.Left + r.Width, oldTop + 5);

			p1.Dispose();
			p2.Dispose();
			p3.Dispose();

			// 6 pixels from oldTop
			int newTop = oldTop + 6;
			_height = r.Height - newTop; // 6 pixels are taken from top, so remaining height is sliderHeight-6
			// 4 regions, (normal - 1/16), (1/8), (normal - 1/16), (3/4 - 1/16)
			Color normalC = AdjustBrightness(fDarkBaseColor, 1.25f);
			Color newC = AdjustBrightness(fDarkBaseColor, 1.1f);
			SolidBrush sbC = new SolidBrush(normalC);
			GradientFill.Fill(g, new Rectangle(r.Left, newTop, r.Width, (_height / 4 - _height / 16)), fDarkBaseColor, normalC, GradientFill.FillDirection.TopToBottom);
			g.FillRectangle(sbC, r.Left, newTop + (_height / 4 - _height / 16), r.Width, _height / 8);
			GradientFill.Fill(g, new Rectangle(r.Left, newTop + (_height / 4 + _height / 16), r.Width, (_height / 4 - _height / 16)), normalC, newC, GradientFill.FillDirection.TopToBottom);
			newTop += _height / 2 - 1;
			GradientFill.Fill(g, new Rectangle(r.Left, newTop, r.Width, (_height / 4 + _height / 8)), fDarkBaseColor, normalC, GradientFill.FillDirection.TopToBottom);
			SolidBrush sbC2 = new SolidBrush(AdjustBrightness(normalC, 1.02f));
			g.FillRectangle(sbC2, new Rectangle(r.Left, newTop + (_height / 4 + _height / 8), r.Width, r.Height - (newTop + (_height / 4 + _height / 8))));
			sbC2.Dispose();
			sbC.Dispose();
		}
		/// <summary>
		/// Icons sit in slots of fIconWidth + fIconSpacing, pushed right by half the spacing and
		/// centred in the height left below the six border rows.
		/// </summary>
		private void DrawIcons(IntPtr g, int _topSpacing, int height)
		{
			if (NoOfIcons == 0) return;
			int iLeft = 0;
			int iTop = _topSpacing + 6;
			int remainingHeight = height - iTop;
			int imgTop = iTop + (remainingHeight / 2 - (fIconHeight / 2));

			for (int i = 0; i < NoOfIcons; i++)
			{
				Imaging.DrawIImage(g, fImgList[i], iLeft + fIconSpacing / 2, imgTop, fIconWidth, fIconHeight);
				iLeft += fIconWidth + fIconSpacing;
			}
		}
		/// <summary>
		/// The selector face is rendered once into its own buffer and reused until a colour, size
		/// or BackColor change sets recreateSelector; each call only blits it and draws the current
		/// icon on top.
		/// </summary>
		private void DrawSelector(IntPtr target, int currentOffset)
		{
			int scExternalRoundness = 0;
			int sLeft = 0;

			if ((sliderSelectorBuffer == null) || recreateSelector)
			{
				if (sliderSelectorG != null)
				{
					if (sliderSelectorHdc != IntPtr.Zero) sliderSelectorG.ReleaseHdc(sliderSelectorHdc);
					sliderSelectorG.Dispose();
				}
				if (sliderSelectorBuffer != null) sliderSelectorBuffer.Dispose();
				// One slot wide and the full control height, so it also covers the topSpacing rows
				// above the bar.
				sliderSelectorBuffer = new Bitmap(fIconWidth + fIconSpacing, this.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				recreateSelector = false;
				sliderSelectorG = Graphics.FromImage(sliderSelectorBuffer);
				int roundWidth = 25;
				int roundHeight = 25;
				int topSpacing = roundHeight / 2;
				int sWidth = fIconWidth + fIconSpacing;
				int sHeight = this.Height - topSpacing;
				Pen p = new Pen(fLightSliderColor);
				SolidBrush sb = new SolidBrush(this.BackColor);
				// BackColor fills the areas outside the rounded shape so its corners blend with
				// the control's background.
				sliderSelectorG.FillRectangle(sb, 0, 0, sliderSelectorBuffer.Width, sliderSelectorBuffer.Height);
				sb.Dispose();
				// The rectangle is 25 pixels taller than the bitmap, so its bottom corners fall
				// outside it and only the top corners show rounded.
				Win32Helper.FillRoundedRectangle(sliderSelectorG
						, p
						, fDarkSliderColor
						, new Rectangle(sLeft, scExternalRoundness, fIconWidth + fIconSpacing, this.Height + roundHeight)
						, new Size(roundWidth, roundHeight)
						);

				SolidBrush sb2 = new SolidBrush(AdjustBrightness(fLightSliderColor, 1.1f));
				try
				{
					GradientFill.Fill(
						sliderSelectorG,
						new Rectangle(sLeft + 1, topSpacing, sWidth - 2, sHeight / 3),
						fDarkSliderColor,
						fLightSliderColor,
						GradientFill.FillDirection.TopToBottom
						);
					GradientFill.Fill(
						sliderSelectorG,
						new Rectangle(sLeft + 1, topSpacing + sHeight / 3, sWidth - 2, sHeight - sHeight / 3),
						fLightSliderColor,
						fDarkSliderColor,
						GradientFill.FillDirection.TopToBottom
						);
				}
				finally
				{
					if (sb2 != null) sb2.Dispose();
				}

				// A second outline only, inset 4 pixels with a smaller radius.
				Win32Helper.FillRoundedRectangle(sliderSelectorG
						, p
						, Color.Empty
						, new Rectangle(sLeft + 4, 4, fIconWidth + fIconSpacing - 8, this.Height + roundHeight)
						, new Size(roundWidth - 6, roundHeight - 6)
						);

				p.Dispose();
				// The HDC stays taken for the later BitBlt calls until the buffer is rebuilt or
				// disposed.
				sliderSelectorHdc = sliderSelectorG.GetHdc();
			}
			sLeft = currentSliderPos;
			Win32Helper.BitBlt(target, sLeft, 0, SliderWidth, this.Height, sliderSelectorHdc, 0, 0, Win32Helper.TernaryRasterOperations.SRCCOPY);

			Imaging.IImage img = null;
			// While dragging, half a slot's worth of travel is added so the index rounds to the
			// nearest icon: with 3 icons and maxSliderPos 162, 50 + 40 = 90 maps to 90 / 162 × 2 =
			// 1.1, so icon 1.
			if (isSliding)
				img = fImgList[GetIndexForSliderPos(currentSliderPos + (maxSliderPos / Math.Max(NoOfIcons - 1, 1) / 2))];
			else
				img = fImgList[fSelectedIndex];
			Imaging.DrawIImage(target, img, sLeft + fIconSpacing / 2, (this.Height / 2 - fIconHeight / 2), fIconWidth, fIconHeight);
		}

		private void Draw(Graphics g)
		{
			Draw(g, 0, 0);
		}
		/// <summary>
		/// Builds the whole control in offScreenBitmap, then copies it into g starting from source
		/// point (x, y); the composite is re-created whenever the client size changes.
		/// </summary>
		private void Draw(Graphics g, int x, int y)
		{
			if (offScreenBitmap == null || offScreenBitmap.Width != this.ClientRectangle.Width || offScreenBitmap.Height != this.ClientRectangle.Height)
			{
				// main offscreen buffer
				if (offscreenG != null)
				{
					if (offscreenHdc != IntPtr.Zero) offscreenG.ReleaseHdc(offscreenHdc);
					offscreenG.Dispose();
				}
				if (offScreenBitmap != null) offScreenBitmap.Dispose();
				offScreenBitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				offscreenG = Graphics.FromImage(offScreenBitmap);
				offscreenHdc = offscreenG.GetHdc();
			}
				

			// The bar is rebuilt when flagged or when its expected size no longer matches.
			if ((barBuffer == null) || recreateSliderbar || barBuffer.Width != iconBarWidth || barBuffer.Height != this.ClientRectangle.Height - topSpacing)
			{
				recreateSliderbar = false;
				// slider background with icon buffer
				if (barG != null)
				{
					if (barHdc != IntPtr.Zero) barG.ReleaseHdc(barHdc);
					barG.Dispose();
				}
				if (barBuffer != null) barBuffer.Dispose();
				barBuffer = new Bitmap(iconBarWidth, this.ClientRectangle.Height - topSpacing, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				barG = Graphics.FromImage(barBuffer);
				// The background is drawn through barG before its HDC is taken; icons go in
				// afterwards through the HDC.
				DrawSliderBG(barG, new Rectangle(0, 0, iconBarWidth, this.Height - topSpacing));
				
				barHdc = barG.GetHdc();
				if (fImgList.Count > 0)
					DrawIcons(barHdc, 0, barBuffer.Height);
			}
			// Paint the top background
			GradientFill.Fill(offscreenHdc, new Rectangle(0, 0, this.Width, topSpacing), this.BackColor, this.BackColor, 0xFF, GradientFill.FillDirection.TopToBottom);
			// Draw only the movable portion of the slider at the correct position
			// Due to special cases like (MaxIconBarOffset == 0), we cannot directly blit the iconBar buffer to offscreen
			Win32Helper.BitBlt(offscreenHdc, 0, topSpacing, this.Width, this.Height - topSpacing, barHdc, (maxSliderPos == 0 ? 0 : currentSliderPos * maxIconBarOffset / maxSliderPos), 0, Win32Helper.TernaryRasterOperations.SRCCOPY);
			if (fImgList.Count > 0)
				DrawSelector(offscreenHdc, currentSliderPos);
			IntPtr targetHdc = g.GetHdc();
			Win32Helper.BitBlt(targetHdc, 0, 0, offScreenBitmap.Width, offScreenBitmap.Height, offscreenHdc, x, y, Win32Helper.TernaryRasterOperations.SRCCOPY);
			g.ReleaseHdc(targetHdc);
		}
		bool currentlyDrawing = false;
		/// <summary>
		/// currentlyDrawing blocks a repaint that starts while one is running; maxSliderPos still 0
		/// means layout may not have been computed yet, so it is recomputed first.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (doNotRedraw)
				return;
			if (currentlyDrawing)
				return;

			currentlyDrawing = true;
			if (maxSliderPos == 0)
				UpdateValues();
			Draw(e.Graphics);
			currentlyDrawing = false;
		}

		protected override void OnResize(EventArgs e)
		{
			// Docking changes the width after the icons were added, so the layout follows the size.
			UpdateValues();
			RecreateBuffers();
			currentSliderPos = GetSliderPosForIndex(fSelectedIndex);
			base.OnResize(e);
		}

		public void DrawIcon(Graphics target, int index, int left, int top, int width, int height)
		{
			if ((index >= 0) && (index < NoOfIcons))
				Imaging.DrawIImage(target, fImgList[index], left, top, width, height);
		}


		/// <summary>
		/// Draw covers every client pixel, so no background erase is needed.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// A press inside the selector's slot starts a drag; anywhere else selects the icon under
		/// the pointer and arms tap-and-hold.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if ((e.X >= currentSliderPos) && (e.X <= currentSliderPos + SliderWidth))
				{
					// slider was touched
					isSliding = true;
					touchDistance = e.X - currentSliderPos;
					RaiseStartedSliding();
				}
				else
				{
					// icon was touched
					// find the index of the icon
					int index = -1;
					// Without scrolling, maxSliderPos is (N − 1) slots, so this reduces to x /
					// slot: x 170 with 81-pixel slots gives icon 2, and x 300 with 3 icons gives
					// -1, so nothing is selected.
					if (maxIconBarOffset == 0)
						// bar is not big enough to slide
						index = GetIndexForSliderPos(e.X);
					else
					{
						// Converts the tap to bar coordinates by adding the bar's current scroll
						// offset before dividing by the slot width.
						int _xOffset = (currentSliderPos * maxIconBarOffset) / maxSliderPos;
						index = (_xOffset + e.X) / (fIconWidth + fIconSpacing);
					}
					if (index != -1)
					{
						if (fHapticFeedback)
							Win32Helper.Vibrate();

						SetSelectedIndex(index);
					}
					mouseDownX = e.X;
					tapAndHoldEnabled = true;
				}
			}
			base.OnMouseDown (e);
		}

		/// <summary>
		/// Moves the selector, clamped to 0..maxSliderPos, and raises OnSliding only when the
		/// nearest icon changes.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (isSliding)
			{
				int iOldIndex = GetIndexForSliderPos(currentSliderPos + (maxSliderPos / Math.Max(NoOfIcons - 1, 1) / 2));
				int _sliderPos = e.X - touchDistance;
				if (_sliderPos > maxSliderPos)
					_sliderPos = maxSliderPos;
				if (_sliderPos < 0)
					_sliderPos = 0;
				currentSliderPos = _sliderPos;
				
				int iNewIndex =  GetIndexForSliderPos(currentSliderPos + (maxSliderPos / Math.Max(NoOfIcons - 1, 1) / 2));
				if (iOldIndex != iNewIndex)
					RaiseOnSliding(iNewIndex);
				this.Invalidate();
			}
			else if (tapAndHoldEnabled)
			{
				// Moving more than one icon width from the press point turns a tap into a drag,
				// with the selector centred under the pointer from then on.
				if (Math.Abs(e.X - mouseDownX) > fIconWidth)
				{
					isSliding = true;
					currentSliderPos = e.X - IconSpacing / 2 - fIconWidth / 2;
					touchDistance = IconSpacing / 2 + fIconWidth / 2;
					RaiseStartedSliding();
				}
				
			}
			base.OnMouseMove (e);
		}

		/// <summary>
		/// Ends a drag by snapping to the nearest icon, which also moves the selector onto that
		/// icon's exact position.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (isSliding)
			{
				isSliding = false;
				int oldSelectedIndex = GetIndexForSliderPos(currentSliderPos + (maxSliderPos / Math.Max(NoOfIcons - 1, 1) / 2));
				SetSelectedIndex(oldSelectedIndex);
				RaiseStoppedSliding();
			}
			tapAndHoldEnabled = false;
			
			base.OnMouseUp (e);
		}

		private int GetSliderPosForIndex(int index)
		{
			// Maps index 0..NoOfIcons-1 linearly onto 0..maxSliderPos; e.g. index 1 of 3 with
			// maxSliderPos 162 gives 81. A single icon sits at 0.
			if (NoOfIcons < 2)
				return 0;
			return (int)( ((float)index / (float)(NoOfIcons - 1)) * (float)maxSliderPos);
		}
		private int GetIndexForSliderPos(int sliderPos)
		{
			// Inverse of GetSliderPosForIndex, truncating toward zero, so callers add half a slot
			// first to round to the nearest icon. Out-of-range results become -1. A single icon
			// is at every position, as the selector has no room to travel.
			if (NoOfIcons == 1)
				return 0;
			int iconIndex = (int)( ((float)sliderPos / (float)maxSliderPos) * (NoOfIcons - 1));
			if ((iconIndex >= NoOfIcons) || (iconIndex < 0))
				iconIndex = -1;
			return iconIndex;
		}

		/// <summary>
		/// The position is set before the event, so handlers see both the new index and the new
		/// selector place; callers must check the range themselves.
		/// </summary>
		private void SetSelectedIndex(int index)
		{
			bool selectedIndexChanged = fSelectedIndex != index;
			fSelectedIndex = index;
			currentSliderPos = GetSliderPosForIndex(index);
			if (selectedIndexChanged)
				RaiseSelectedIndexChanged();
			if (fSelectedIndex == index)
				this.Invalidate();
		}

		/// <summary>
		/// Lets a host paint the composite into its own Graphics, with (x, y) picking the source
		/// point in the composite.
		/// </summary>
		public void DrawSenseSliderToBuffer(Graphics target, int x, int y)
		{
			Draw(target, x, y);
		}
		/// <summary>
		/// These let a host forward mouse events; the coordinates must already be relative to this
		/// control.
		/// </summary>
		public void VirtualMouseDown(MouseEventArgs e)
		{
			this.OnMouseDown(e);
		}
		public void VirtualMouseMove(MouseEventArgs e)
		{
			this.OnMouseMove(e);
		}
		public void VirtualMouseUp(MouseEventArgs e)
		{
			this.OnMouseUp(e);
		}

		#region IDisposable Members

		/// <summary>
		/// base.Dispose() runs Dispose(true), which releases the buffers below.
		/// </summary>
		void IDisposable.Dispose()
		{
			base.Dispose();
		}
		#endregion

		bool isSliding = false;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The buffers keep their HDCs for the control's whole life; they are released
				// before the Graphics and bitmaps are disposed.
				if (offscreenG != null)
				{
					if (offscreenHdc != IntPtr.Zero) offscreenG.ReleaseHdc(offscreenHdc);
					offscreenG.Dispose();
				}
				if (barG != null)
				{
					if (barHdc != IntPtr.Zero) barG.ReleaseHdc(barHdc);
					barG.Dispose();
				}
				if (sliderSelectorG != null)
				{
					if (sliderSelectorHdc != IntPtr.Zero) sliderSelectorG.ReleaseHdc(sliderSelectorHdc);
					sliderSelectorG.Dispose();
				}
				if (offScreenBitmap != null) offScreenBitmap.Dispose();
				if (sliderSelectorBuffer != null) sliderSelectorBuffer.Dispose();
				if (barBuffer != null) barBuffer.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}

	/// <summary>
	/// A transparent panel that lets you create darkened overlays
	/// </summary>
	public class TransparentPanel : Panel, IDisposable
	{
		/// <summary>
		/// False means the next paint must capture and darken what lies beneath the panel before
		/// drawing.
		/// </summary>
		bool isPaintBackgroundComplete = true;
		/// <summary>
		/// Alpha for the transparency
		/// </summary>
		public byte Alpha
		{
			get { return fAlpha; }
			set
			{
				fAlpha = value;
				this.Invalidate();
			}
		}
		/// <summary> Field for <see cref="Alpha"/> </summary>
		private byte fAlpha = 128;

		public TransparentPanel()
		{
			this.BackColor = Color.Black;
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// do not call base. Background is transparent now
		}
		/// <summary>
		/// Call this after what lies beneath the panel has changed, so the next paint captures it
		/// again.
		/// </summary>
		public void UpdateTransparency()
		{
			isPaintBackgroundComplete = false;
			if (this.Visible)
				this.Invalidate();
		}
		bool currentlyDrawing = false;
		Bitmap bufferBmp = null;		Graphics bufferG = null; IntPtr bufferHdc = IntPtr.Zero;
		Bitmap bgBmp = null;			Graphics bG = null; IntPtr bgHdc = IntPtr.Zero;
		Bitmap blackBmp = null;			Graphics blackG = null; IntPtr blackHdc = IntPtr.Zero;
		protected override void OnPaint(PaintEventArgs pe)
		{
			// Copies the pixels now in the paint DC into bgBmp, blends that copy with black, then
			// Refresh repaints through the else branch using the darkened copy.
			if (!isPaintBackgroundComplete)
			{
				if (bgBmp == null)
				{
					bgBmp = new Bitmap(this.Width, this.Height);
					bG = Graphics.FromImage(bgBmp);
					bgHdc = bG.GetHdc();
				}
				IntPtr sgHdc = pe.Graphics.GetHdc();
				Win32Helper.BitBlt(bgHdc, 0, 0, this.Width, this.Height, sgHdc, 0, 0, Win32Helper.TernaryRasterOperations.SRCCOPY);
				pe.Graphics.ReleaseHdc(sgHdc);
				
				// Alpha Blend with Black rectangle sized this.Width and this.Height;
				if (blackBmp == null)
				{
					blackBmp = new Bitmap(this.Width, this.Height);
					blackG = Graphics.FromImage(blackBmp);
					blackHdc = blackG.GetHdc();
				}
				// BLACKNESS fills with black without reading a source, so no source DC is needed.
				Win32Helper.BitBlt(blackHdc, 0, 0, this.Width, this.Height, IntPtr.Zero, 0, 0, Win32Helper.TernaryRasterOperations.BLACKNESS);
				// Blends the black bitmap with the captured copy using fAlpha as the blend amount
				// (128 by default).
				Win32Helper.DoAlphaBlend(bgHdc, blackHdc, 0, 0, this.Width, this.Height, fAlpha);
				isPaintBackgroundComplete = true;
				currentlyDrawing = false;
				this.Refresh();
			}
			else
			{
				if (currentlyDrawing) return;
				currentlyDrawing = true;
				
				// Nothing is drawn until a background has been captured.
				if (bgBmp != null)
				{
					if (bufferBmp == null)
					{
						if (bufferG != null) bufferG.Dispose();
						if (bufferBmp != null) bufferBmp.Dispose();
						bufferBmp = new Bitmap(this.Width, this.Height);
						bufferG = Graphics.FromImage(bufferBmp);
					}
					// The HDC is released again before base.OnPaint, because child drawing goes
					// through bufferG.
					bufferHdc = bufferG.GetHdc();
					Win32Helper.BitBlt(bufferHdc, 0, 0, this.Width, this.Height, bgHdc, 0, 0, Win32Helper.TernaryRasterOperations.SRCCOPY);
					bufferG.ReleaseHdc(bufferHdc);
					// Paint handlers draw onto the buffer over the darkened background, and the
					// result is then blitted to the screen in one copy.
					base.OnPaint(new PaintEventArgs(bufferG, pe.ClipRectangle));
					bufferHdc = bufferG.GetHdc();
					IntPtr sgHdc = pe.Graphics.GetHdc();
					Win32Helper.BitBlt(sgHdc, 0, 0, this.Width, this.Height, bufferHdc, 0, 0, Win32Helper.TernaryRasterOperations.SRCCOPY);
					bufferG.ReleaseHdc(bufferHdc);
					pe.Graphics.ReleaseHdc(sgHdc);
				}
				currentlyDrawing = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Disposing the form's controls comes here, not to IDisposable.Dispose below.
			if (disposing)
				((IDisposable)this).Dispose();
			base.Dispose(disposing);
		}

		#region IDisposable Members

		/// <summary>
		/// Each HDC is released before its Graphics and bitmap are disposed; bufferHdc is released
		/// at the end of every paint, so only bufferG needs disposing here.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (bgBmp != null)
			{
				if (bG != null)
				{
					if (bgHdc != IntPtr.Zero) bG.ReleaseHdc(bgHdc);
					bG.Dispose();
				}
				bgBmp.Dispose();
			}
			if (blackBmp != null)
			{
				if (blackG != null)
				{
					if (blackHdc != IntPtr.Zero) blackG.ReleaseHdc(blackHdc);
					blackG.Dispose();
				}
				blackBmp.Dispose();
			}
			if (bufferBmp != null)
			{
				if (bufferG != null)
				{
					bufferG.Dispose();
				}
				bufferBmp.Dispose();
			}

		}

		#endregion
	}
}
