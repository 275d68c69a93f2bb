using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("SenseTimeTracker.Tests.CollectionsByName", "SenseTimeTracker.Tests")]

namespace SenseTimeTracker.Tests
{
    /// <summary>Runs the first start before any other test has made a user.</summary>
    public class CollectionsByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// One program per test run: the database in the test home (tests.runsettings sets HOME) and
    /// TimeTracker.xml beside the program start empty, as on a new device.
    /// </summary>
    public static class TestEnvironment
    {
        static TestEnvironment()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (!home.Contains("sensetimetracker-tests"))
                throw new InvalidOperationException("The tests run with HOME set by tests.runsettings, not " + home);
            if (Directory.Exists(Path.Combine(home, "SenseTimeTracker")))
                Directory.Delete(Path.Combine(home, "SenseTimeTracker"), true);
            // Beside the program, found without starting DatabaseManager, which reads the file.
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(DatabaseManager).Assembly.Location), "TimeTracker.xml"));
        }

        public static void Ensure()
        {
        }

        /// <summary>A user of the tests' own, made current, for the tests after the first start.</summary>
        public static User CurrentUser(string name = "tester")
        {
            User user = User.Users.FirstOrDefault(u => u.Name == name);
            if (user == null)
            {
                user = new User { Name = name, EncryptedPassword = Password.Encrypt(name) };
                user.Insert();
            }
            Persistance.Instance.UserId = user.Id;
            return user;
        }

        public static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }
    }

    /// <summary>Answers the program's modal dialogs in turn, as the user would, while a call runs.</summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Queue<Action<Form>> answers;
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly HashSet<Form> busy = new HashSet<Form>();
        private Form answered;
        private Exception failure;

        public Dialogs(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        public int Unanswered
        {
            get { return answers.Count; }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // A form whose answer is still running (its closing may show a box) waits for it.
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !busy.Contains(f));
            if (form == null || form == answered || answers.Count == 0)
                return;
            answered = form;
            busy.Add(form);
            Action<Form> answer = answers.Dequeue();
            // Answered from the form's message queue, not from inside the timer, which does not
            // tick again until its handler returns.
            form.BeginInvoke((Action)(() =>
            {
                try
                {
                    answer(form);
                }
                catch (Exception e)
                {
                    // The test fails instead of waiting on a form that stays open.
                    failure = failure ?? e;
                    form.DialogResult = DialogResult.Cancel;
                }
                finally
                {
                    busy.Remove(form);
                }
            }));
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            if (failure != null)
                throw new XunitException("Answering a dialog failed: " + failure);
        }

        /// <summary>Presses the button of the box that gives this result.</summary>
        public static Action<Form> Press(DialogResult result)
        {
            return form =>
            {
                // Mono's own MessageBox names its buttons without giving them a result.
                Button button = Gui.Controls<Button>(form).FirstOrDefault(b => b.DialogResult == result || b.Text.Replace("&", string.Empty) == result.ToString());
                if (button == null)
                    throw new XunitException("No " + result + " button on " + form.GetType().Name + " " + form.Text);
                button.PerformClick();
            };
        }

        /// <summary>Fills a form through its list, then chooses Ready (or Cancel).</summary>
        public static Action<Form> Fill(Action<SenseListControl> fill, DialogResult result = DialogResult.OK)
        {
            return form =>
            {
                fill(Gui.List(form));
                form.DialogResult = result;
            };
        }
    }

    /// <summary>A user's taps and typing on the program's lists.</summary>
    public static class Gui
    {
        public static IEnumerable<T> Controls<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T grandChild in Controls<T>(child))
                    yield return grandChild;
            }
        }

        public static SenseListControl List(Control form)
        {
            return Controls<SenseListControl>(form).First();
        }

        public static IEnumerable<T> Items<T>(SenseListControl list)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i] is T)
                    yield return (T)list[i];
        }

        public static T Item<T>(SenseListControl list, Func<T, bool> match)
        {
            return Items<T>(list).First(match);
        }

        private static void Mouse(Control control, string method, MouseButtons button, Point point)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, point.X, point.Y, 0) });
        }

        /// <summary>A tap on the item: the list scrolls it into view first.</summary>
        public static void Tap(SenseListControl list, SenseListControl.ISenseListItem item, MouseButtons button = MouseButtons.Left)
        {
            list.FocusedItem = item;
            Rectangle r = item.ClientRectangle;
            var point = new Point(r.Left + 10, r.Top + r.Height / 2);
            Mouse(list, "OnMouseDown", button, point);
            Mouse(list, "OnMouseUp", button, point);
        }

        /// <summary>A key pressed on the list with the item in focus.</summary>
        public static void Key(SenseListControl list, SenseListControl.ISenseListItem item, Keys key)
        {
            list.FocusedItem = item;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Taps a text item and types into the editor that opens.</summary>
        public static void Type(SenseListControl list, SensePanelTextboxItem item, string text)
        {
            Tap(list, item);
            TextBox editor = Controls<TextBox>(list).First(box => box.Visible);
            editor.Text = text;
            list.Focus();
        }

        public static SensePanelTextboxItem TextItem(SenseListControl list, string label)
        {
            return Item<SensePanelTextboxItem>(list, item => item.LabelText == label + ":");
        }

        public static void Click(Menu menu, string text)
        {
            foreach (MenuItem item in menu.MenuItems)
            {
                if (item.Text == text)
                {
                    item.PerformClick();
                    return;
                }
            }
            throw new XunitException("No menu entry " + text);
        }
    }
}
