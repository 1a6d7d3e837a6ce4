/*
 * Checks the rules under the jobs using small hand-traced inputs: SAX words, means and distances,
 * gap filling, the numerosity reduction options of BuildMatrix, tree counts, and how the form maps
 * clicks to depths and paths, keeps surprises and predicts expected counts. Most tests call the
 * classes directly; those that need the form reach its private methods through Window.Call.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Xunit;

namespace TORLENIA.TimeSeries.Tests
{
	/// <summary>The rules the jobs rest on: words, gap filling, numerosity reduction, the tree and its clicks.</summary>
	public class RuleTests
	{
		[Fact]
		public void SaxWordsFollowTheBreakpoints()
		{
			SAX sax = new SAX(4, 4);
			// 6 points in 4 segments: each point counts twice, so segments share the middle points.
			sax.SetData(new double[] { -2, -2, -0.2, 0.2, 2, 2 });
			// Without normalisation, the segment means are -2, -0.8, 0.8 and 2, which give 4, 4, 1
			// and 1: higher values get lower symbols.
			Assert.Equal(new byte[] { 4, 4, 1, 1 }, sax.ConvertSAX(false));

			sax.SetData(new double[] { 1, 2, 3, 4, 5, 6, 7, 8 });
			// A rising series, once normalised, reads from the top symbol down.
			Assert.Equal(new byte[] { 4, 3, 2, 1 }, sax.ConvertSAX(true));

			sax.SetData(new double[] { 5, 5, 5, 5, 5, 5, 5, 5 });
			// A constant series, whose spread is zero, still gives a word, made of the middle
			// symbol 3.
			Assert.Equal(new byte[] { 3, 3, 3, 3 }, sax.ConvertSAX(true));
		}

		[Fact]
		public void SaxAndTreeKeepExactValues()
		{
			SAX sax = new SAX(4, 4);
			sax.SetData(new double[] { 1, 2, 3, 4, 5, 6, 7, 8 });
			// The second SetData replaces the first data, so the mean is that of 10, 10, 10 and 30
			// only.
			sax.SetData(new double[] { 10, 10, 10, 30 });
			Assert.Equal(15, sax.Mean());

			sax.SetData(new double[30]);
			// For 30 points, the distance between the all-1 and all-4 words is expected to equal
			// Math.Sqrt(30) * 1.34 to six decimal places.
			Assert.Equal(Math.Sqrt(30) * 1.34, sax.MinDist(new byte[] { 1, 1, 1, 1 }, new byte[] { 4, 4, 4, 4 }), 6);

			Tree t = new Tree(4, 2);
			t.Insert(new byte[] { 1, 1 }, 0);
			t.Insert(new byte[] { 2, 1 }, 1);
			for (int i = 0; i < 3; i++)
				t.InsertDiff(new byte[] { 1, 1 }, 10 + i);
			Assert.Equal(2, t.GetMaxWeight());
		}

		[Fact]
		public void LoadFileFillsEveryInnerGap()
		{
			string file = Window.Data("3 NaN 3 5\nNaN NaN NaN 1\n");
			// 3 fills the gap between two 3s, and the three NaNs between 5 and 1, across the line
			// break, step by (1 - 5) / 4 = -1, giving 4, 3 and 2.
			Assert.Equal(new[] { 3.0, 3, 3, 5, 4, 3, 2, 1 }, new SuffixTree().LoadFile(file).Cast<double>());
		}

		[Theory]
		[InlineData(1, new[] { 0, 1, 2, 3, 4, 5, 6 })]
		[InlineData(2, new[] { 0, 2, 3, 4, 5, 6 })]
		[InlineData(3, new[] { 0, 2, 3, 4, 5 })]
		[InlineData(4, new[] { 0, 3 })]
		[InlineData(5, new[] { 0, 3, 6 })]
		public void NumerosityReductionKeepsTheWindowsOfItsOption(byte option, int[] kept)
		{
			// Without normalisation and with one point per symbol, 1 is word symbol 1 and -1 is 4:
			// the windows read 111 111 114 141 411 111 112.
			ArrayList data = new ArrayList(new[] { 1, 1, 1, 1, -1, 1, 1, 1, 0.3 });
			int[] offsets = new int[0];
			// BuildMatrix takes windows of 4 points in 3 segments, without normalisation, and
			// returns the kept words while setting offsets to their start positions. Option 1
			// keeps all seven windows, and each other option's expected offsets are listed against
			// the windows above.
			ArrayList words = new SuffixTree(3).BuildMatrix(data, ref offsets, 4, 3, false, option);
			Assert.Equal(kept, offsets);
			// One word is returned per kept offset, so the two line up one to one.
			Assert.Equal(kept.Length, words.Count);
		}

		[Fact]
		public void MonotonicWordsNeverTurn()
		{
			SAX sax = new SAX(4, 4);
			Assert.True(sax.IsMonotonic(new byte[] { 1, 1, 2, 4 }));
			// 1, 3, 3, 2 rises and then falls, so it is not monotonic; repeated symbols alone do
			// not break monotony.
			Assert.False(sax.IsMonotonic(new byte[] { 1, 3, 3, 2 }));
		}

		[Fact]
		public void InsertCountsWeightsAndOffsetsOnEveryLevel()
		{
			Tree t = new Tree(4, 2);
			t.Insert(new byte[] { 1, 2 }, 0);
			t.Insert(new byte[] { 1, 2 }, 5);
			t.Insert(new byte[] { 1, 3 }, 7);
			t.Insert(new byte[] { 2, 4 }, 9);

			// Children are indexed by symbol minus one, so children[0] is symbol 1 and its
			// children[1] is the word 12.
			Node one = t.Root.children[0];
			Assert.Equal(3, one.weight);
			Assert.Equal(new[] { 0, 5, 7 }, one.offset.Cast<int>());
			Assert.Equal(2, one.children[1].weight);
			Assert.Equal(new[] { 0, 5 }, one.children[1].offset.Cast<int>());
			// MaxWeight holds the largest weight on each level: 3 for symbol 1, then 2 for the
			// word 12.
			Assert.Equal(new[] { 3, 2 }, t.MaxWeight);
			Assert.Equal(4, t.GetTotalCount());
		}

		[Fact]
		public void ClicksMapToDepthsAndPaths()
		{
			using (Window w = new Window())
			{
				// GetPath reads alphabet_size, so it is set before the calls.
				typeof(VizTree).GetField("alphabet_size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(w.Form, (byte)4);
				Assert.Equal(new byte[] { 3 }, Window.Call(w.Form, "GetPath", 1, 3));
				// The expected paths read a 1-based index in base 4: index 7 at depth 2 gives (7 -
				// 1) / 4 + 1 = 2 and (7 - 1) % 4 + 1 = 3.
				Assert.Equal(new byte[] { 2, 3 }, Window.Call(w.Form, "GetPath", 2, 7));
				Assert.Equal(new byte[] { 2, 4 }, Window.Call(w.Form, "GetPath", 2, 8));
				Assert.Equal(new byte[] { 1, 1, 1 }, Window.Call(w.Form, "GetPath", 3, 1));

				// Levels of a 1000 pixel wide panel of depth 4 lie 225 pixels apart.
				int[] x = { 10, 226, 330, 451, 600, 900 };
				// Clicks on a level give its depth, while clicks between levels give minus the
				// level before them: 330 lies past level 1 and 600 past level 2.
				int[] depth = { 0, 1, -1, 2, -2, 4 };
				Assert.Equal(depth, x.Select(i => (int)Window.Call(w.Form, "GetDepth", i, 1000, 4)));
			}
		}

		[Fact]
		public void SurprisesAreKeptInOrderUpToTen()
		{
			using (Window w = new Window())
			{
				ArrayList scores = new ArrayList(), paths = new ArrayList();
				// Twelve scores arrive out of order; only the ten highest stay, in descending
				// order, so 0.1 and 0.05 drop. Each path carries its score times 100, so the test
				// can check the pairs stay together.
				double[] arriving = { 0.5, 0.9, 0.1, 0.7, 0.3, 1.0, 0.2, 0.8, 0.6, 0.4, 0.05, 0.95 };
				foreach (double s in arriving)
					Window.Call(w.Form, "InsertSurprise", s, scores, paths, new[] { (byte)(s * 100) });

				double[] top = arriving.OrderByDescending(s => s).Take(10).ToArray();
				Assert.Equal(top, scores.Cast<double>());
				Assert.Equal(top.Select(s => (byte)(s * 100)), paths.Cast<byte[]>().Select(p => p[0]));
			}
		}

		[Fact]
		public void PredictKeepsTheFractionOfTheScaledCount()
		{
			// 12 was never seen; 1 starts 3 of 20 words, 2 ends 4 of them, and the second series is 3 times longer: 1.8.
			Tree t = new Tree(2, 2);
			for (int i = 0; i < 20; i++)
				t.Insert(i < 3 ? new byte[] { 1, 1 } : i < 7 ? new byte[] { 2, 2 } : new byte[] { 2, 1 }, i);
			// The arguments are the word counts of the two series, 20 and 60.
			t.Predict(20, 60);
			Assert.Equal(-1, t.GetNode(new byte[] { 1, 2 }).expected);
		}

		[Fact]
		public void PredictRetriesWithShorterWindows()
		{
			// 1121 was never seen, nor 112, but 11, 12 and 21 were: 2*3*3/(5*3) = 1.2, and 6 for a series 5 times longer.
			Tree t = new Tree(2, 4);
			for (int i = 0; i < 5; i++)
				t.Insert(i < 2 ? new byte[] { 1, 1, 1, 1 } : new byte[] { 2, 1, 2, 1 }, i);
			// Five words of the first series against 25 of the second scale the estimate by 5.
			t.Predict(5, 25);
			Assert.Equal(-6, t.GetNode(new byte[] { 1, 1, 2, 1 }).expected);
		}
	}
}
