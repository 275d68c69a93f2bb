/*
 * Creates test records through the business classes' own Insert methods. Each record gets a unique
 * name and fixed type and number values that other tests assert on, such as project number P1,
 * task number T1 and type dev in export lines. Bind builds a slider panel inside a bare form
 * around a list control. Count runs a scalar SQL query with one @id parameter on the shared
 * connection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;

namespace SenseTimeTracker.Tests
{
    /// <summary>Clients, projects, tasks and time cards stored through the program's own classes.</summary>
    public static class Data
    {
        public static Client Client(string name = "client")
        {
            var client = new Client { Name = TestEnvironment.Unique(name), Type = "type" };
            client.Insert();
            return client;
        }

        public static Project Project(Client client, string name = "project", string number = "P1")
        {
            var project = new Project { ClientId = client.Id, Name = TestEnvironment.Unique(name), Number = number, Type = "type" };
            project.Insert();
            return project;
        }

        public static Task Task(Project project, string name = "task", int estimate = 0, Guid? category = null)
        {
            // The task takes its client id from the project, so the task and its project name the
            // same client.
            var task = new Task { Client = project.ClientId, Project = project.Id, Name = TestEnvironment.Unique(name), Number = "T1", Type = "dev", EstimatedTime = estimate };
            // Category is set only when given; otherwise the Task constructor's default stays,
            // which DatabaseTests expects to be the unknown category.
            if (category.HasValue)
                task.Category = category.Value;
            task.Insert();
            return task;
        }

        public static TimeCard Card(Task task, DateTime start, double hours, string description = "work")
        {
            // The final time is the start plus the hours, so a 9:00 start with 1.5 hours ends at
            // 10:30.
            var card = new TimeCard { Task = task.Id, StartDateTime = start, FinalDateTime = start.AddHours(hours), Description = description };
            card.Insert();
            return card;
        }

        /// <summary>A slider panel as the main form makes it, bound to a list of the device's size.</summary>
        public static T Bind<T>(Func<Form, T> create, out SenseListControl list) where T : SliderPanel
        {
            var owner = new Form();
            list = new SenseListControl { Size = new Size(480, 600) };
            // The list is placed on the owner form before the panel is created with that form and
            // bound to the list.
            owner.Controls.Add(list);
            T panel = create(owner);
            panel.Bind(list);
            return panel;
        }

        public static int Count(string sql, Guid id)
        {
            var command = new System.Data.SqlServerCe.SqlCeCommand(sql, DatabaseManager.DbConnection);
            command.Parameters.Add("@id", id);
            // The connection is opened and closed around the one query, so callers must not hold
            // it open. Because the scalar is only converted, a single stored int such as
            // utilisation can be read as well as a count.
            DatabaseManager.DbConnection.Open();
            try
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }
    }
}
