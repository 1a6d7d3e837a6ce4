/*
 * Reads a numeric series from a space-separated text file, repairs NaN gaps, and turns each
 * sliding window into a SAX symbol word. Words are kept according to the same 1 to 5 reduction
 * codes the Options dialog produces. LoadFile hands its list to CheckMissingValue, which fills
 * gaps through InterpolateMissingValue. BuildMatrix needs window_len set through the constructor
 * or WindowLen before it runs; it returns the kept words, copies them into arSymbol and passes
 * their start offsets back through its ref argument.
 */
using System;
using System.Collections;
using System.IO;

namespace TORLENIA.TimeSeries
{
	/// <summary>
	/// Summary description for SuffixTree.
	/// </summary>
	class SuffixTree
	{
		private int window_len;
		private byte[,] arSymbol;
		private int[] arOffset;

		public SuffixTree()
		{
			window_len = 0;
		}

		public SuffixTree(int wlen)
		{
			window_len = wlen;
		}

		public int WindowLen
		{
			get {return window_len;}
			set {window_len = value;}
		}

		/// <summary>
		/// Each line is split on single spaces, so repeated spaces give empty tokens, which are
		/// skipped; "NaN" becomes Double.NaN and every other token goes to Double.Parse, which
		/// throws on unreadable text.
		/// </summary>
		public ArrayList LoadFile(string filename)
		{
			ArrayList data = new ArrayList();

			if (!File.Exists(filename))
			{
				Console.WriteLine("{0} does not exist!", filename);
				return data;
			}

			StreamReader reader = File.OpenText(filename);
			string valueline;
			string[] value = null;
			while ((valueline = reader.ReadLine()) != null)
			{
				value = valueline.Split(' ');
				for (int i=0; i<value.Length; i++)
				{
					if (value[i] == "NaN")
						data.Add(Double.NaN);
					else if (value[i] != "")
						data.Add((double)Double.Parse(value[i]));
				}
			}
			Console.WriteLine(Convert.ToString(data.Count));
			reader.Close();

			// Check for missing values and replace them with interpolation
			CheckMissingValue(ref data);
			
			return data;

		}

		public void CheckMissingValue(ref ArrayList data)
		{
			int index = 0;
			int next = 0;
			ArrayList missing = new ArrayList();

			// ArrayList.IndexOf compares with Equals, and Double.NaN.Equals(Double.NaN) is true,
			// so boxed NaN entries are found.
			index = data.IndexOf(Double.NaN);
			
			// if NaN not found, index = -1, return
			if (index < 0)
				return;

			do 
			{
				next = index;

				if (index > 0)
				{	
					// Add the first data point and the consecutive missing values to a list
					missing.Clear();
					// missing holds the value before the gap, the NaN run, then the value after
					// it; only the inner entries are rewritten and copied back, offset by one. For
					// example [1, NaN, NaN, 4] becomes 1, 2, 3, 4.
					missing.Add((double)data[index-1]);
					while (next < data.Count && Double.IsNaN((double)data[next]))
					{
						missing.Add((double)data[next]);
						next++;
					}

					// Only perform interpolation if the last segment is longer
					// Otherwise delete all the data starting at index
					if (next < data.Count)
					{
						missing.Add((double)data[next]);
						InterpolateMissingValue(ref missing);
						for (int i=index; i<next; i++)
						{
							data[i] = missing[i-index+1];
						}
					}
					else
					{
						// A gap reaching the end has no right neighbour to interpolate toward, so
						// it is cut off and the search stops.
						data.RemoveRange(index, next-index);
						break;
					}
				}
				// If the first value is missing, advance until find a non-missing value
				else if (index == 0)
				{
					next = 0;
					while (next < data.Count && Double.IsNaN((double)data[next]))
					{
						next++;
					}
					// A leading gap is dropped, which shifts every later index down by next.
					data.RemoveRange(0, next);
				}

				// Look for more missing values
				int indextemp = data.IndexOf(Double.NaN);
				index = indextemp;
			} while (index > 0);
		}

		/// <summary>
		/// Endpoints within 1e-5 of each other fill the gap with the first value; otherwise the
		/// values step evenly between the two endpoints.
		/// </summary>
		public void InterpolateMissingValue(ref ArrayList missing)
		{
			if (Math.Abs((double)missing[0] - (double)missing[missing.Count-1]) < 1e-5)
			{
				for (int i=1; i<missing.Count-1; i++)
					missing[i] = missing[0];
			}
			else
			{
				double diff = ((double)missing[missing.Count-1] - (double)missing[0])/(missing.Count-1);
				for (int i=1; i<missing.Count-1; i++)
					missing[i] = diff*i + (double)missing[0];
			}	
		}

		public ArrayList BuildMatrix(ArrayList alData, ref int[] arOffset, byte alphabet_size, int num_seg, bool NORM, byte NR_option)
		{
			SAX sax = new SAX(num_seg, alphabet_size);
			ArrayList subseq = new ArrayList();   
			ArrayList rows =  new ArrayList();
			byte[] symbols = new byte[num_seg];
			double[] data = new double[window_len];
			byte[] last = new byte[num_seg];
			int index = 0;

			for (int start=0; start < alData.Count-window_len+1; start++)
			{
				// retrieve subsequence
				alData.CopyTo(start, data, 0, window_len);
				sax.SetData(data);
				symbols = sax.ConvertSAX(NORM);		
				// A fresh copy is needed because ConvertSAX returns the SAX object's own symbol
				// buffer, which the next window overwrites.
				byte[] one_row =  new byte[num_seg];
				Array.Copy(symbols, 0, one_row, 0, symbols.Length);

				// the first subsequence	
				if (start == 0)	
				{
					// The first window is kept under every option and seeds last.
					Array.Copy(symbols, 0, last, 0, symbols.Length);
					rows.Add(one_row);
					subseq.Add(start);
					index += 1;
				}
				
				else if (NR_option == 1 || (NR_option == 2 && !IsEqual(one_row, last)) || (NR_option == 3 && !(sax.ZeroDist(one_row, last))))
				{
					// Option 1 keeps every window. Option 2 keeps a word that differs from the
					// last kept word. Option 3 keeps it only when some position differs from the
					// last kept word by more than one symbol.
					rows.Add(one_row);
					subseq.Add(start);
					Array.Copy(one_row, 0, last, 0, one_row.Length);
					index += 1;
				}

				else if (NR_option == 4)
				{
					// Option 4 keeps a non-monotonic word only when some position differs from the
					// last kept word by more than one symbol.
					if (!sax.IsMonotonic(one_row))
						if (rows.Count == 0 || (rows.Count > 0 && !sax.ZeroDist(one_row, last)))
						{
							rows.Add(one_row);
							subseq.Add(start);
							Array.Copy(one_row, 0, last, 0, one_row.Length);
							index += 1;
						}
				}

				// Non-overlapping window
				else if (NR_option == 5)
				{
					// Option 5 keeps only starts that are multiples of the window length, for
					// example 0, 128 and 256 for a 128-sample window.
					if (start % window_len == 0)
					{
						rows.Add(one_row);
						subseq.Add(start);
						Array.Copy(one_row, 0, last, 0, one_row.Length);
						index += 1;
					}
				}
			}

			// Both arrays are sized by the kept count; when the series has fewer samples than
			// window_len, the loop never runs and both arrays are empty.
			arSymbol = new byte[index, num_seg];
			arOffset = new int[index];

			subseq.CopyTo(arOffset);

			byte[] buffer;
			for (int i=0; i<index; i++)
			{
				buffer = (byte[])rows[i];
				for (int j=0; j<num_seg; j++)
					arSymbol[i, j] = buffer[j];
			}
			
			return rows;
		}

		private double GetMax(double[] data)
		{
			double max = data[0];
			for (int i=1; i < data.Length; i++)
			{
				if (data[i] > max)
					max = data[i];
			}
			return max;
		}

		private double GetMin(double[] data)
		{
			double min = data[0];
			for (int i=1; i<data.Length; i++)
			{
				if (data[i] < min)
					min = data[i];
			}
			return min;
		}

		public bool IsEqual(byte[] data1, byte[] data2)
		{
			if (data1.Length != data2.Length)
				return false;
			else
			{
				bool flag = true;
				for (int i=0; i<data1.Length; i++)
				{
					if (data1[i] != data2[i])
					{
						flag = false;
						break;
					}
				}
				return flag;
			}
		}
	}	

	/// <summary>
	/// The child array has b slots, all null; data takes d, and the offset list starts empty.
	/// </summary>
	public class Node
	{
		public byte data;
		public Node[] children;
		public Node parent;
		public int expected;
		public int weight;
		public int depth;
		public double x;
		public double y;
		public double x_tmp;
		public double y_tmp;
		public ArrayList offset;

		public Node(byte b, byte d, byte depth)
		{
			data = d;
			expected = 0;
			weight = 0;
			this.depth = depth;
			children = new Node[b];
			x = 0.0;
			y = 0.0;
			x_tmp = 0.0;
			y_tmp = 0.0;
			offset = new ArrayList();
			for (byte i=0; i<b; i++)
				children[i] = null;
		}
	}
}
