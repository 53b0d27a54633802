using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs the Navigator's MainForm in the test: a Maps folder beside Navigator.exe holding only
	/// the maps a test names, a fresh registry key and POI folder, message boxes answered and their
	/// texts kept, and the form's private members reached by reflection.
	/// </summary>
	public sealed class App : IDisposable
	{
		public static readonly string Dir = Path.GetDirectoryName(typeof(Navigator.MainForm).Assembly.Location);
		public static readonly string MapsDir = Path.Combine(Dir, "Maps");
		public static readonly string PoiDir = Path.Combine(Dir, "POI");
		public static readonly string SampleMap = Path.Combine(Dir, "..", "..", "..", "..", "Navigator", "Maps", "sample.map");
		static readonly object NewInterface = Activator.CreateInstance(typeof(Navigator.MainForm).GetNestedType("INTERFACE", BindingFlags.NonPublic), true);
		/// <summary>
		/// The form's own settings key, as a new form's Interface holds it.
		/// </summary>
		public static readonly string RegistryKey = (string)Field(NewInterface, "RegistryKey").GetValue(NewInterface);
		public static readonly List<string> Messages = new List<string>();

		public readonly Form Form;
		static System.Windows.Forms.Timer messageBoxTimer;

		/// <summary>
		/// Only the given map files stay in the Maps folder; settings and POIs start from nothing.
		/// </summary>
		public static void Prepare(params string[] maps)
		{
			if (Directory.Exists(MapsDir)) Directory.Delete(MapsDir, true);
			Directory.CreateDirectory(MapsDir);
			foreach (string map in maps) File.Copy(map, Path.Combine(MapsDir, Path.GetFileName(map)));
			if (Directory.Exists(PoiDir)) Directory.Delete(PoiDir, true);
			Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
			Messages.Clear();
		}

		public App(Form form)
		{
			Form = form;
		}

		/// <summary>
		/// Shows a new MainForm, as Program does, over the given maps (the sample map when none is
		/// named) and waits until its start has finished.
		/// </summary>
		public static App Start(params string[] maps)
		{
			Prepare(maps.Length == 0 ? new string[] { SampleMap } : maps);
			return Open();
		}

		/// <summary>
		/// Shows a new MainForm over the maps, settings and POIs that are there.
		/// </summary>
		public static App Open()
		{
			AnswerMessageBoxes();
			App app = new App(new Navigator.MainForm());
			app.Form.Show();
			Pump(() => (bool)app.Get("Interface.Running"));
			return app;
		}

		public void Dispose()
		{
			if (!Form.IsDisposed) Form.Close();
			Pump(() => Form.IsDisposed);
		}

		/// <summary>
		/// A field of the form, or of one of its fields: "Interface.NaviCoord.Latitude".
		/// </summary>
		public object Get(string path)
		{
			object value = Form;
			foreach (string name in path.Split('.')) value = Field(value, name).GetValue(value);
			return value;
		}

		public void Set(string path, object newValue)
		{
			int dot = path.LastIndexOf('.');
			object owner = dot < 0 ? Form : Get(path.Substring(0, dot));
			Field(owner, path.Substring(dot + 1)).SetValue(owner, newValue);
		}

		public T Control<T>(string name) where T : Control
		{
			return (T)Get(name);
		}

		public object Call(string method, params object[] args)
		{
			return Form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
		}

		/// <summary>
		/// A click on a menu item as the form wires it: the item's own Click handler.
		/// </summary>
		public void Click(string item)
		{
			object control = Get(item);
			// The desktop's link label is clicked between its mouse down and its mouse up.
			MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
			if (control is LinkLabel) InvokeEvent(control, "MouseDown", mouse);
			InvokeEvent(control, "Click", EventArgs.Empty);
			if (control is LinkLabel) InvokeEvent(control, "MouseUp", mouse);
		}

		public void KeyDown(Keys key)
		{
			Call("MainForm_KeyDown", Form, new KeyEventArgs(key));
		}

		public void KeyUp(Keys key)
		{
			Call("MainForm_KeyUp", Form, new KeyEventArgs(key));
		}

		void Mouse(string handler, Point point)
		{
			Call(handler, Form, new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
		}

		/// <summary>
		/// A press on the screen from one point to another: a tap when both lie in one zone.
		/// </summary>
		public void Press(Point down, Point up)
		{
			Mouse("MainForm_MouseDown", down);
			Mouse("MainForm_MouseUp", up);
		}

		/// <summary>
		/// The middle of a touch zone: 1 top left, 2 top right, 3 bottom left, 4 bottom right.
		/// </summary>
		public Point Zone(int zone)
		{
			Size size = Form.ClientSize;
			return new Point(zone % 2 == 1 ? size.Width / 4 : size.Width * 3 / 4, zone <= 2 ? size.Height / 4 : size.Height * 3 / 4);
		}

		public void Tap(int zone)
		{
			Press(Zone(zone), Zone(zone));
		}

		/// <summary>
		/// Holds the finger down in a zone until MouseDownTimer has fired.
		/// </summary>
		public void LongPress(int zone)
		{
			Mouse("MainForm_MouseDown", Zone(zone));
			Pump(() => !((System.Windows.Forms.Timer)Get("MouseDownTimer")).Enabled);
			Mouse("MainForm_MouseUp", Zone(zone));
		}

		/// <summary>
		/// Holds a key down until its timer has fired, then lets it go.
		/// </summary>
		public void LongKey(Keys key, string timer)
		{
			KeyDown(key);
			Pump(() => !((System.Windows.Forms.Timer)Get(timer)).Enabled);
			KeyUp(key);
		}

		/// <summary>
		/// Lets the form paint what it drew, as it does between two user actions.
		/// </summary>
		public void Settle()
		{
			Pump(() => !(bool)Get("Interface.RefreshingScreen"));
		}

		public double Latitude { get { return (double)Get("Interface.NaviCoord.Latitude"); } }
		public double Longitude { get { return (double)Get("Interface.NaviCoord.Longitude"); } }

		/// <summary>
		/// Sets the position the map shows, as Go to leaves it: free of the GPS.
		/// </summary>
		public void MoveTo(double latitude, double longitude)
		{
			object coord = Get("Interface.NaviCoord");
			Set("Interface.NaviCoord", Activator.CreateInstance(coord.GetType(), latitude, longitude));
			Set("Interface.FreeNaviCoord", true);
			Call("DrawMap");
			Settle();
		}

		public void Key(Keys key)
		{
			KeyDown(key);
			KeyUp(key);
		}

		/// <summary>
		/// Types the text into a box and presses Enter there, through the box's KeyPress handler.
		/// </summary>
		public void Type(string box, string text)
		{
			TextBox textBox = Control<TextBox>(box);
			textBox.Text = text;
			InvokeEvent(textBox, "KeyPress", new KeyPressEventArgs('\r'));
		}

		/// <summary>
		/// Runs the action from the message loop once the form next waits there, as for the
		/// input panels, which wait for keys inside a handler.
		/// </summary>
		public static void Later(Action action)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate { timer.Dispose(); action(); };
			timer.Start();
		}

		public static void Pump(Func<bool> until, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!until())
			{
				Assert.True(DateTime.Now < end, "timed out; messages: " + string.Join(" / ", Messages));
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Closes every message box as it opens and keeps its text in Messages.
		/// </summary>
		public static void AnswerMessageBoxes()
		{
			if (messageBoxTimer != null) messageBoxTimer.Dispose();
			System.Windows.Forms.Timer timer = messageBoxTimer = new System.Windows.Forms.Timer();
			timer.Interval = 20;
			timer.Tick += delegate
			{
				Form[] forms = new Form[Application.OpenForms.Count];
				((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
				foreach (Form form in forms)
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (text == null) continue;
					Messages.Add((string)text.GetValue(form));
					form.Close();
				}
			};
			timer.Start();
		}

		static void InvokeEvent(object control, string name, EventArgs args)
		{
			MethodInfo raise = typeof(Control).GetMethod("On" + name, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { args.GetType() }, null);
			raise.Invoke(control, new object[] { args });
		}

		static FieldInfo Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}
	}
}
