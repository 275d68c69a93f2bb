/*
 * Wraps a Color for XML: SerializeColor writes it as a hex "Value" attribute and parses it back.
 * Setting Color saves through Persistance.Instance when one exists.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace SenseTimeTracker.Misc
{
	/// <summary>
	/// Summary description for Color.
	/// </summary>
	public class TheColor
	{
		private Color color = Color.Black;
			
		public TheColor()
		{
		}
		
		public TheColor(Color color)
		{
			this.color = color;
		}
		
		[XmlIgnore]
		public Color Color
		{
			get { return color; }
			set 
			{
				color = value;
				
				if (Persistance.Instance != null)
				{
					Persistance.Instance.Serialize();
				}
			}
		}
		
		[XmlAttribute("Value")]
		public string SerializeColor
		{
			// ToArgb includes alpha, so opaque black gives "0xff000000"; Convert.ToInt32 with base
			// 16 accepts the "0x" prefix when parsing.
			get { return @"0x" + color.ToArgb().ToString("x06"); }
			set { color = Color.FromArgb(Convert.ToInt32(value, 16)); }
		}
	}
}
