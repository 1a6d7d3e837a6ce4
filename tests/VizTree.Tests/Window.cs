using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORLENIA.TimeSeries.Tests
{
	/// <summary>
	/// Test helper: the program's own main form, shown, with its private handlers and fields
	/// reached by reflection, and its modal dialogs answered as a person would.
	/// </summary>
	public class Window : IDisposable
	{
		public readonly VizTree Form = new VizTree();

		public Window()
		{
			Form.Show();
		}

		public void Dispose()
		{
			Form.Dispose();
		}

		public T Get<T>(string name)
		{
			return (T)Field(Form, name);
		}

		public void Click(string handler)
		{
			Call(Form, handler, null, EventArgs.Empty);
		}

		/// <summary>A click released on a panel, raised through the panel's MouseUp event.</summary>
		public void Mouse(string panel, double x, double y)
		{
			Call(Get<PictureBox>(panel), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(x), (int)Math.Round(y), 0));
		}

		/// <summary>Runs a handler that opens a modal dialog, and presses that dialog's default button.</summary>
		public void Answer(string handler)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				if (dialog != Form && dialog.AcceptButton != null)
				{
					timer.Stop();
					dialog.AcceptButton.PerformClick();
				}
			};
			timer.Start();
			Click(handler);
			timer.Dispose();
		}

		/// <summary>File > Open, Add... or Add Data with the given file picked in the open dialog.</summary>
		public void Open(string handler, string file)
		{
			Get<OpenFileDialog>("dlgOpenFile").FileName = file;
			Answer(handler);
		}

		public void ShowTree()
		{
			Click("buttonShowTree_Click");
		}

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			MethodInfo m = o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
				.First(x => x.Name == name && x.GetParameters().Length == args.Length);
			return m.Invoke(o, args);
		}

		/// <summary>The temp folder of this run's data files, emptied when the run starts.</summary>
		static readonly string Folder = Path.Combine(Path.GetTempPath(), "viztree-tests");

		static Window()
		{
			if (Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			Directory.CreateDirectory(Folder);
		}

		public static string Data(string text)
		{
			string file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>Writes a series to a data file, one line of space separated numbers per ten points.</summary>
		public static string Series(int length, Func<int, double> f)
		{
			var lines = Enumerable.Range(0, (length + 9) / 10).Select(l => string.Join(" ",
				Enumerable.Range(l * 10, Math.Min(10, length - l * 10)).Select(i => f(i).ToString("R", CultureInfo.InvariantCulture))));
			return Data(string.Join("\n", lines) + "\n");
		}

		public static string First()
		{
			return Series(400, i => Math.Sin(i * Math.PI / 20) + 0.5 * Math.Sin(i * 0.31));
		}

		public static string Second()
		{
			return Series(300, i => Math.Sin(i * Math.PI / (i < 150 ? 20 : 8)));
		}

		/// <summary>
		/// Counts the pixels of an image drawn in a colour, anti-aliased shades included: the same
		/// hue for a bright colour, dark pixels for black.
		/// </summary>
		public static int Pixels(Image image, Color color)
		{
			Bitmap b = new Bitmap(image);
			BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] p = new int[b.Width * b.Height];
			Marshal.Copy(d.Scan0, p, 0, p.Length);
			b.UnlockBits(d);
			return p.Select(Color.FromArgb).Count(x => color.GetSaturation() == 0 ? x.GetBrightness() < 0.3
				: x.GetSaturation() > 0.3 && Math.Abs(x.GetHue() - color.GetHue()) < 15);
		}
	}
}
