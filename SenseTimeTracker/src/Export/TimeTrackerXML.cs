/*
 * Object graph that XmlSerializer writes as a TimeTracker root holding clients, their projects,
 * tasks and time cards. Short fields become attributes and descriptions and details become child
 * elements. The Id GUIDs are excluded from the output. Serialize writes the whole graph to the
 * given file.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace SenseTimeTracker.Export
{
	/// <summary>
	/// Summary description for XML.
	/// </summary>
	[XmlRoot("TimeTracker")]		
	public class TimeTrackerXML
	{		
		private List<Client> clients = new List<Client>();		
		
		public List<Client> Clients { get { return clients; } set { clients = value; } }

		public void Serialize(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(TimeTrackerXML));

			// StreamWriter with only a path creates the file or overwrites an existing one, using
			// UTF-8.
			System.IO.TextWriter writer = new System.IO.StreamWriter(fileName);
			
			try
			{
				serializer.Serialize(writer, this);
			}
			finally
			{
				// The finally block closes the file even when serialization throws.
				writer.Close();
			}
		}
		
		public class Client
		{
			private List<Project> projects = new List<Project>();
			
			[XmlAttribute()]
			public string Name { get; set; }
			
			[XmlAttribute()]
			public string Type { get; set; }
			
			/// <summary>
			/// Marked XmlIgnore, so it stays in memory only and is not written.
			/// </summary>
			[XmlIgnore()]
			public Guid Id { get; set; }
			
			public List<Project> Projects { get { return projects; } set { projects = value; } }
		}
		
		public class Project
		{
			private List<Task> tasks = new List<Task>();
			
			[XmlAttribute()]
			public string Name { get; set; }
			
			[XmlAttribute()]
			public string Number { get; set; }
			
			[XmlAttribute()]
			public string Type { get; set; }
			
			[XmlIgnore()]
			public Guid Id { get; set; }
			
			public List<Task> Tasks { get { return tasks; } set { tasks = value; } }
		}
		
		public class Task
		{
			private List<TimeCard> timeCards = new List<TimeCard>();
			
			[XmlAttribute()]
			public string Name { get; set; }
			
			[XmlAttribute()]
			public string Number { get; set; }
			
			[XmlAttribute()]
			public string Type { get; set; }
			
			[XmlElement()]
			public string Description { get; set; }
			
			[XmlAttribute()]
			public string Location { get; set; }
			
			[XmlAttribute()]
			public int Estimate { get; set; }
			
			[XmlIgnore()]
			public Guid Id { get; set; }
			
			public List<TimeCard> TimeCards { get { return timeCards; } set { timeCards = value; } }
		}
		
		public class TimeCard
		{
			[XmlElement()]
			public string Description { get; set; }
			
			[XmlElement()]
			public string Details { get; set; }
			
			/// <summary>
			/// XmlSerializer writes DateTime attributes in xs:dateTime format.
			/// </summary>
			[XmlAttribute()]
			public DateTime StartTime { get; set; }
			
			[XmlAttribute()]
			public DateTime FinalTime { get; set; }
		}
	}
}
