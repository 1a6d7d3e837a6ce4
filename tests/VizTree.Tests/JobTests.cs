/*
 * Drives the program's main form through the Window helper, with one test per job a user does:
 * opening and adding series, showing the tree, options, clicks on branches and nodes, zoom and
 * scroll, reset and print. Each test shows its own form, picks files or answers dialogs by
 * reflection, and then checks private fields and counts coloured pixels in the panels' images.
 * Window.First writes 400 points and Window.Second writes 300, so with a window length of 32 the
 * word counts below are bounded by 400 - 32 + 1 and 300 - 32 + 1. The tests run one at a time
 * because the assembly turns off test parallelisation.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TORLENIA.TimeSeries.Tests
{
	/// <summary>One test for each job of the program, through the main form as Main builds it.</summary>
	public class JobTests
	{
		/// <summary>
		/// Picks the non-null child with the most offsets, which is the most frequent next symbol,
		/// skipping the empty slots the children array keeps for unseen symbols. First throws when
		/// every child is null, so callers use it only on nodes that have children.
		/// </summary>
		static Node Heaviest(Node n)
		{
			return n.children.Where(c => c != null).OrderByDescending(c => c.offset.Count).First();
		}

		/// <summary>Clicks the main tree just off the middle of the branch from a node's parent to it.</summary>
		static void ClickBranch(Window w, Node n)
		{
			// Clicks the midpoint of the parent and child coordinates, moved one pixel down; for
			// example, a parent at (100, 50) and a child at (300, 90) give a click at (200, 71).
			w.Mouse("pbTree", (n.parent.x + n.x) / 2, (n.parent.y + n.y) / 2 + 1);
		}

		[Fact]
		public void Job01_StartShowsTheMainWindow()
		{
			// Main stays in its message loop until the form closes, so the checks are taken inside
			// a timer tick and asserted only after Invoke returns.
			VizTree shown = null;
			bool paramsEnabled = true, fits = false;
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				timer.Stop();
				shown = Application.OpenForms.OfType<VizTree>().First();
				GroupBox param = (GroupBox)Window.Field(shown, "groupBoxParam");
				paramsEnabled = param.Enabled;
				Rectangle screen = SystemInformation.WorkingArea;
				// The form fits when the right edge of the parameter group and the bottom of the
				// subsequence panel both lie inside the screen's working area.
				fits = param.Right <= screen.Width && ((Control)Window.Field(shown, "pbSubseq")).Bottom <= screen.Height;
				shown.Close();
			};
			timer.Start();
			typeof(VizTree).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

			Assert.Equal("File", shown.Menu.MenuItems[0].Text);
			Assert.Equal(new[] { "Open...", "Add...", "Print" }, shown.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(m => m.Text));
			foreach (string panel in new[] { "pbTS", "pbTree", "pbZoomIn", "pbSubseq" })
				Assert.True(((PictureBox)Window.Field(shown, panel)).Width > 0);
			// The parameters stay disabled until a series is opened.
			Assert.False(paramsEnabled);
			Assert.True(fits);
		}

		[Fact]
		public void Job02_OpenPlotsTheSeriesWithItsGapsFilled()
		{
			using (Window w = new Window())
			{
				// The file has two leading NaNs, a two-value gap between 2 and 8, and a trailing
				// NaN after a line break.
				string file = Window.Data("NaN NaN 1 2  NaN NaN 8\n9 10 NaN\n");
				w.Open("menuOpen_Click", file);

				// The leading and trailing NaNs are dropped, and the inner gap is filled on a
				// straight line: (8 - 2) / 3 = 2 per step gives 4 and 6.
				Assert.Equal(new[] { 1.0, 2, 4, 6, 8, 9, 10 }, w.Get<ArrayList>("alData").Cast<double>());
				Assert.Equal(file, w.Get<Label>("labelFilename").Text);
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTS").Image, Color.Blue) > 0);
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTS").Image, Color.Black) > 0);
				foreach (string c in new[] { "groupBoxParam", "buttonShowTree", "buttonZoomIn", "buttonReset" })
					Assert.True(w.Get<Control>(c).Enabled, c);
				Assert.True(w.Get<MenuItem>("menuAdd").Enabled);

				// An all-negative series keeps its top inside the plot.
				w.Open("menuOpen_Click", Window.Series(20, i => i % 2 == 0 ? -10 : -20));
				Bitmap plot = (Bitmap)w.Get<PictureBox>("pbTS").Image;
				Assert.True(Window.Pixels(plot, Color.Blue) > 0);
				Assert.Equal(0, Window.Pixels(plot.Clone(new Rectangle(0, 0, plot.Width, 3), plot.PixelFormat), Color.Blue));
			}
		}

		[Fact]
		public void Job03_NumberBoxesTakeDigitsAndBackspaceOnly()
		{
			using (Window w = new Window())
			{
				foreach (string box in new[] { "txtWindowLen", "txtNumSeg" })
				{
					foreach (Keys key in new[] { Keys.A, Keys.D7, Keys.NumPad3, Keys.Back, Keys.OemPeriod })
					{
						// KeyDown sees the key first and KeyPress then decides, whatever the typed
						// character, so the two must be raised in this order. Only the top-row 7,
						// keypad 3 and backspace may pass.
						Window.Call(w.Form, box + "_KeyDown", null, new KeyEventArgs(key));
						KeyPressEventArgs press = new KeyPressEventArgs('x');
						Window.Call(w.Form, box + "_KeyPress", null, press);
						bool digit = key == Keys.D7 || key == Keys.NumPad3 || key == Keys.Back;
						Assert.Equal(!digit, press.Handled);
					}
				}
			}
		}

		[Fact]
		public void Job04_ShowTreeGrowsTheTreeOfTheWordsOrRefusesALongWindow()
		{
			using (Window w = new Window())
			{
				// 20 points with a 21-point window, and then an empty window length, are both
				// refused through a dialog that Answer accepts, and no tree is built.
				w.Open("menuOpen_Click", Window.Series(20, i => i % 3));
				w.Get<TextBox>("txtWindowLen").Text = "21";
				w.Answer("buttonShowTree_Click");
				Assert.Null(w.Get<Tree>("t"));
				w.Get<TextBox>("txtWindowLen").Text = "";
				w.Answer("buttonShowTree_Click");
				Assert.Null(w.Get<Tree>("t"));

				// The window length is set before opening so the tree below uses 32-point windows.
				w.Get<TextBox>("txtWindowLen").Text = "32";
				w.Open("menuOpen_Click", Window.First());
				w.ShowTree();
				Tree t = w.Get<Tree>("t");
				int words = w.Get<int>("total_weight");
				Assert.InRange(words, 2, 400 - 32);
				// The weights of the first-level nodes add up to total_weight, so every kept word
				// is counted once at the top.
				Assert.Equal(words, t.Root.children.Where(c => c != null).Sum(c => c.weight));
				Assert.Equal(4, t.Depth);

				// Following the heaviest child four times reaches a leaf, and the word is read
				// back from depth 1 to depth 4.
				Node leaf = Heaviest(Heaviest(Heaviest(Heaviest(t.Root))));
				byte[] word = { leaf.parent.parent.parent.data, leaf.parent.parent.data, leaf.parent.data, leaf.data };
				SAX sax = new SAX(4, 4);
				foreach (int o in leaf.offset)
				{
					// Every offset stored at that leaf must rebuild the same word from its own 32
					// points, with normalisation on.
					sax.SetData(w.Get<ArrayList>("alData").GetRange(o, 32).Cast<double>().ToArray());
					Assert.Equal(word, sax.ConvertSAX(true));
				}
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTree").Image, Color.Red) > 100);
			}
		}

		[Fact]
		public void Job05_AdvancedOptionsChangeTheNextTreeAndCancelKeepsThem()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				// The first dialog commits no numerosity reduction and no normalisation; the
				// second changes the reduction option but is cancelled.
				w.Click("buttonOption_Click");
				Options op = w.Get<Options>("Op");
				((RadioButton)Window.Field(op, "radioNRNone")).Checked = true;
				((RadioButton)Window.Field(op, "radioNormOff")).Checked = true;
				Window.Call(op, "buttonOK_Click", null, EventArgs.Empty);

				w.Click("buttonOption_Click");
				op = w.Get<Options>("Op");
				((RadioButton)Window.Field(op, "radioNRComplete")).Checked = true;
				Window.Call(op, "buttonCancel_Click", null, EventArgs.Empty);

				w.ShowTree();
				// 369 words, one for every 32-point window of the 400 points, show that the
				// committed choice survived the cancel.
				Assert.Equal(400 - 32 + 1, w.Get<int>("total_weight"));
				Assert.False(w.Get<bool>("NORM"));
			}
		}

		[Fact]
		public void Job06_AddPlotsTheSecondSeries()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				string file = Window.Second();
				w.Open("menuAdd_Click", file);

				Assert.Equal(300, w.Get<ArrayList>("alData2").Count);
				Assert.Equal(file, w.Get<Label>("labelFilename2").Text);
				Assert.True(w.Get<RadioButton>("radioViewSecond").Enabled);
				// Adding a second series switches the view to the difference.
				Assert.True(w.Get<RadioButton>("radioViewDiff").Checked);
				Image plot = w.Get<PictureBox>("pbTS").Image;
				Assert.True(Window.Pixels(plot, Color.Blue) > 0);
				// The first series is plotted in blue and the second in green.
				Assert.True(Window.Pixels(plot, Color.Green) > 0);

				// Add Data replaces the second series: 50 points, not 350.
				w.Open("buttonAddData_Click", Window.Series(50, i => i % 7));
				Assert.Equal(50, w.Get<ArrayList>("alData2").Count);
			}
		}

		[Fact]
		public void Job07_SecondSeriesTree()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.Open("menuAdd_Click", Window.Second());
				// With the second series in view, the tree's offsets must index the 300 points of
				// that series.
				w.Get<RadioButton>("radioViewSecond").Checked = true;
				w.ShowTree();

				Tree t = w.Get<Tree>("t");
				int words = w.Get<int>("total_weight2");
				Assert.Equal(words, t.Root.children.Where(c => c != null).Sum(c => c.weight));
				Assert.All(t.Root.children.Where(c => c != null).SelectMany(c => c.offset.Cast<int>()), o => Assert.InRange(o, 0, 300 - 32));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTree").Image, Color.Red) > 100);
			}
		}

		[Fact]
		public void Job08_DifferenceTreeRanksSurprisingPatterns()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.Open("menuAdd_Click", Window.Second());
				w.ShowTree();

				Tree t = w.Get<Tree>("t");
				int first = w.Get<int>("total_weight"), second = w.Get<int>("total_weight2");
				// In the difference tree, a node's weight is the first series' count minus the
				// second's, and its offsets hold the windows of both. The sums use no null check,
				// so every root slot is expected to hold a node.
				Assert.Equal(first - second, t.Root.children.Sum(c => c.weight));
				Assert.Equal(first + second, t.Root.children.Sum(c => c.offset.Count));
				// At least one grandchild has a negative expected count.
				Assert.Contains(t.Root.children, c => c.children.Any(cc => cc.expected < 0));

				ArrayList surprising = w.Get<ArrayList>("surprising");
				ArrayList scores = w.Get<ArrayList>("scores");
				Assert.InRange(surprising.Count, 1, 10);
				// The surprise scores come in descending order, and each surprising path leads to
				// a node with non-zero weight.
				Assert.Equal(scores.Cast<double>().OrderByDescending(s => s), scores.Cast<double>());
				Assert.All(surprising.Cast<byte[]>(), p => Assert.NotEqual(0, t.GetNode(p).weight));

				Image tree = w.Get<PictureBox>("pbTree").Image;
				// A fixed pixel near the top-left corner of the tree image must be pure blue.
				Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)tree).GetPixel(12, 10).ToArgb());
				Assert.True(Window.Pixels(tree, Color.Blue) > 100);
				Assert.True(Window.Pixels(tree, Color.Black) > 0);
			}
		}

		[Fact]
		public void Job09_ClickingABranchShowsItsSubsequences()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.ShowTree();
				Node cc = Heaviest(Heaviest(w.Get<Tree>("t").Root));
				ClickBranch(w, cc);

				// The clicked branch makes curOffset the node's own offset list instance, not a
				// copy.
				Assert.Same(cc.offset, w.Get<ArrayList>("curOffset"));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbSubseq").Image, Color.Blue) > 0);
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTS").Image, Color.Red) > 0);

				w.Open("menuAdd_Click", Window.Second());
				w.ShowTree();
				// A node with more offsets than its absolute weight has windows from both series;
				// for example, 5 and 2 give 7 offsets and a weight of 3.
				cc = w.Get<Tree>("t").Root.children.SelectMany(n => n.children)
					.Where(n => n.offset.Count > Math.Abs(n.weight)).OrderByDescending(n => n.offset.Count).First();
				ClickBranch(w, cc);

				Assert.Same(cc.offset, w.Get<ArrayList>("curOffset"));
				Bitmap subseq = (Bitmap)w.Get<PictureBox>("pbSubseq").Image;
				// The top 40% of the panel holds the first series' subsequences in blue with no
				// green, and the bottom half holds the second series' in green.
				Bitmap top = subseq.Clone(new Rectangle(0, 0, subseq.Width, subseq.Height * 4 / 10), subseq.PixelFormat);
				Bitmap bottom = subseq.Clone(new Rectangle(0, subseq.Height / 2, subseq.Width, subseq.Height / 2), subseq.PixelFormat);
				Assert.True(Window.Pixels(top, Color.Blue) > 0);
				Assert.Equal(0, Window.Pixels(top, Color.Green));
				Assert.True(Window.Pixels(bottom, Color.Green) > 0);
			}
		}

		[Fact]
		public void Job10_ClickingNodesZoomsIntoTheirSubtrees()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.ShowTree();
				Node c = Heaviest(w.Get<Tree>("t").Root);
				// Clicking a node in the main tree zooms on it, and the zoomed path is that node's
				// symbol.
				w.Mouse("pbTree", c.x, c.y);
				Assert.Equal(new[] { c.data }, w.Get<byte[]>("pathZoomedIn"));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbZoomIn").Image, Color.Red) > 0);

				Node cc = Heaviest(c);
				// The zoom panel uses x_tmp and y_tmp rather than x and y, so clicks there are
				// aimed at those coordinates.
				w.Mouse("pbZoomIn", cc.x_tmp, cc.y_tmp);
				Assert.Equal(new[] { c.data, cc.data }, w.Get<byte[]>("pathZoomedIn"));

				Node ccc = Heaviest(cc);
				// A branch clicked in the zoom panel selects subsequences just as one in the main
				// tree does.
				w.Mouse("pbZoomIn", (cc.x_tmp + ccc.x_tmp) / 2, (cc.y_tmp + ccc.y_tmp) / 2 + 1);
				Assert.Same(ccc.offset, w.Get<ArrayList>("curOffset"));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbSubseq").Image, Color.Blue) > 0);
			}
		}

		[Fact]
		public void Job11_ZoomAndScrollMoveThePlot()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.ShowTree();
				ClickBranch(w, Heaviest(Heaviest(w.Get<Tree>("t").Root)));
				ArrayList highlight = w.Get<ArrayList>("curOffset");

				// At zoom level 0 the whole series is shown, so the plot cannot scroll right.
				Assert.False(w.Get<Button>("buttonRight").Enabled);
				w.Click("buttonZoomIn_Click");
				Assert.True(w.Get<Button>("buttonRight").Enabled);
				w.Click("buttonRight_Click");
				w.Click("buttonRight_Click");
				w.Click("buttonZoomIn_Click");
				w.Click("buttonZoomIn_Click");
				int before = w.Get<int>("start_pos");
				w.Click("buttonRight_Click");
				// After zooming three levels, one more right scroll must move start_pos forward
				// and enable the left button, while the highlighted subsequences stay the same
				// list.
				Assert.True(w.Get<int>("start_pos") > before);
				Assert.True(w.Get<Button>("buttonLeft").Enabled);
				Assert.Same(highlight, w.Get<ArrayList>("curOffset"));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTS").Image, Color.Red) > 0);

				// Scrolling left until the button disables must end at start_pos 0, and zooming
				// out until its button disables must end at level 0.
				while (w.Get<Button>("buttonLeft").Enabled)
					w.Click("buttonLeft_Click");
				Assert.Equal(0, w.Get<int>("start_pos"));
				while (w.Get<Button>("buttonZoomOut").Enabled)
					w.Click("buttonZoomOut_Click");
				Assert.Equal(0, w.Get<int>("zoom_level"));
				Assert.False(w.Get<Button>("buttonRight").Enabled);

				// A file opened after scrolling is plotted from its start.
				w.Click("buttonZoomIn_Click");
				w.Click("buttonRight_Click");
				// Opening a new file after a zoom and a scroll resets start_pos to 0.
				w.Open("menuOpen_Click", Window.Series(50, i => i % 7));
				Assert.Equal(0, w.Get<int>("start_pos"));
				Assert.True(Window.Pixels(w.Get<PictureBox>("pbTS").Image, Color.Blue) > 0);
			}
		}

		[Fact]
		public void Job12_ResetClearsPanelsAndParameters()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				// Several settings are changed first, so the reset below has something to restore.
				w.Get<TextBox>("txtWindowLen").Text = "16";
				w.Get<ComboBox>("comboAlphabet").SelectedIndex = 5;
				w.Click("buttonOption_Click");
				Options op = w.Get<Options>("Op");
				((RadioButton)Window.Field(op, "radioNRNone")).Checked = true;
				Window.Call(op, "buttonOK_Click", null, EventArgs.Empty);
				w.ShowTree();

				w.Click("buttonReset_Click");
				// Reset restores a 32-point window, 4 segments, an alphabet of 4, reduction option
				// 3 and normalisation on.
				Assert.Equal("32", w.Get<TextBox>("txtWindowLen").Text);
				Assert.Equal("4", w.Get<TextBox>("txtNumSeg").Text);
				Assert.Equal("4", w.Get<ComboBox>("comboAlphabet").Text);
				Assert.Equal(3, w.Get<Options>("Op").NR_OPT);
				Assert.True(w.Get<Options>("Op").NORM);
				Assert.False(w.Get<GroupBox>("groupBoxParam").Enabled);
				Assert.Equal("", w.Get<Label>("labelFilename").Text);
				// A click on the tree after reset must draw nothing: no panel shows any red or
				// blue.
				w.Mouse("pbTree", w.Get<PictureBox>("pbTree").Width / 3, w.Get<PictureBox>("pbTree").Height / 2);
				foreach (string panel in new[] { "pbTS", "pbTree", "pbZoomIn", "pbSubseq" })
					Assert.Equal(0, Window.Pixels(w.Get<PictureBox>(panel).Image, Color.Red) + Window.Pixels(w.Get<PictureBox>(panel).Image, Color.Blue));
			}
		}

		[Fact]
		public void Job13_PrintDrawsThePlotAndTheTreeOnThePage()
		{
			using (Window w = new Window())
			{
				w.Open("menuOpen_Click", Window.First());
				w.ShowTree();
				// The page is 850 by 1100 with 100-pixel margins, and the protected OnPrintPage is
				// called directly, as the print dialog would cause.
				Bitmap page = new Bitmap(850, 1100);
				using (Graphics g = Graphics.FromImage(page))
				{
					g.Clear(Color.White);
					Window.Call(w.Get<PrintDocument>("printDoc"), "OnPrintPage", new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null));
				}
				Assert.True(Window.Pixels(page, Color.Red) > 100);
				Assert.True(Window.Pixels(page, Color.Blue) > 100);
				// Nothing dark may fall in the left 100-pixel margin, so the drawing stays inside
				// the margin bounds.
				Assert.True(Window.Pixels(page.Clone(new Rectangle(0, 0, 100, 1100), page.PixelFormat), Color.Black) == 0);
			}
		}
	}
}
