using System;

namespace TORLENIA.TimeSeries
{
	/// <summary>
	/// Summary description for SAX.
	/// </summary>
	public class SAX
	{
		private int num_seg;
		private byte alphabet_size;
		private double[] time_series;
		private double[] breakpoints;
		private byte[] symbols;
		private double[,] dist_matrix;

		public SAX(int nseg, byte asize)
		{
			time_series = new double[0];
			try
			{
				// Sizes outside 2-10 are reported on the console and replaced by 4, and the
				// constructor waits for a line of console input.
				if (asize < 2 || asize > 10)
					throw new Exception();
			}
			catch (Exception)
			{
				Console.WriteLine("Alphabet size must be between 2 and 10!");
				Console.WriteLine("Re-assign alphabet size to 4");
				asize = 4;
				Console.In.ReadLine();
			}

			finally
			{
				num_seg = nseg;
				alphabet_size = asize;
				symbols = new byte[num_seg];
			
				// Breakpoints cut a standard normal curve into alphabet_size equally likely
				// regions, and they assume the data has been normalised.
				switch (alphabet_size)
				{
					case 2:
						breakpoints = new double[]{0.0};
						break;
					case 3:
						breakpoints = new double[]{-0.43, 0.43};
						break;
					case 4:
						breakpoints = new double[]{-0.67, 0.0, 0.67};
						break;
					case 5:
						breakpoints = new double[]{-0.84, -0.25, 0.25, 0.84};
						break;
					case 6:
						breakpoints = new double[]{-0.97, -0.43, 0.0, 0.43, 0.97};
						break;
					case 7:
						breakpoints = new double[]{-1.07, -0.57, -0.18, 0.18, 0.57, 1.07};
						break;
					case 8:
						breakpoints = new double[]{-1.15, -0.67, -0.32, 0.0, 0.32, 0.67, 1.15};
						break;
					case 9:
						breakpoints = new double[]{-1.22, -0.76, -0.43, -0.14, 0.14, 0.43, 0.76, 1.22};
						break;
					case 10:
						breakpoints = new double[]{-1.28, -0.84, -0.52, -0.25, 0.0, 0.25, 0.52, 0.84, 1.28};
						break;
				}

				// Build lookup table for distance
				// symbol1 and symbol2 are the position after symbol is sorted, NOT the data value!!!!!  important
				BuildDistMatrix();
			}
		}

		public int NumSeg
		{
			get {return num_seg;}
			set {num_seg = value;}
		}

		public byte AlphabetSize
		{
			get {return alphabet_size;}
			set {alphabet_size = value;}
		}

		public byte[] SAX_symbol
		{
			get {return symbols;}
		}

		public void SetData(double[] data)
		{
			if (time_series.Length != data.Length)
				time_series = new double[data.Length];
			Array.Copy(data, 0, time_series, 0, data.Length);
		}

		public byte[] ConvertSAX(bool NORM)
		{
			double remainder;
			double[] PAA_data = new double[num_seg];
			remainder = Math.IEEERemainder(time_series.Length, num_seg);

			// IEEERemainder can return a negative value, so only zero counts as an even split.
			if (remainder != 0)
			{
				// Obtaining LCM for the length of time series and the number of segments, to avoid round off error
				int lcm = GetLCM();
				double[] dup_data;

				// Normalize the data, stretch the data to LCM length, then compute PAA
				if (NORM)
				{
					double[] norm_data = Normalize();	
					dup_data = DupArray(norm_data, lcm/time_series.Length);
				}
				else
					dup_data = DupArray(time_series, lcm/time_series.Length);

				PAA_data = GetPAA(dup_data);
			}
			else
			{
				// Normalize the data then compute PAA
				if (NORM)
				{
					double[] norm_data = Normalize();
					PAA_data = GetPAA(norm_data);
				}
				else
					PAA_data = GetPAA(time_series);
			}

			symbols = GetSymbol(PAA_data);
			return symbols;
		}

		public byte[] GetSymbol(double[] PAA)
		{
			bool flag = false;
			for (int i=0; i<num_seg; i++)
			{
				for (int j=0; j<alphabet_size-1; j++)
				{
					if (PAA[i] <= breakpoints[j])
					{
						// Symbols count down from alphabet_size at the lowest breakpoint to 1
						// above the top one, so a higher symbol means a lower PAA value.
						symbols[i] = (byte)(alphabet_size - j);
						flag = true;
						break;
					}
				}
				// A value above every breakpoint falls in the top region and gets symbol 1.
				if (!flag)
					symbols[i] = 1;
				flag = false;
			}
			return symbols;
		}

		private double[] GetPAA(double[] data)
		{
			int seg_len = data.Length / num_seg;
			int start = 0;
			double[] PAA = new double[num_seg];

			if (num_seg == data.Length)
				Array.Copy(data, PAA, data.Length);
			else
			{
				for (int i=0; i<num_seg; i++)
				{
					PAA[i] = Mean(data, start, start+seg_len-1);
					start += seg_len;
				}
			}
			return PAA;
		}

		public double MinDist(byte[] data1, byte[] data2)
		{
			double dist = 0.0;

			if (data1.Length == data2.Length && data1.Length == num_seg)
			{
				for (byte i=0; i<num_seg; i++)
				{
					// Symbols start at 1, so subtracting 1 gives the matrix index.
					dist += dist_matrix[data1[i]-1, data2[i]-1];
				}
				// The scale factor is the window length divided by the segment count.
				dist = Math.Sqrt(((double)time_series.Length/num_seg)*dist);
				return dist;
			}

			// -1 marks words whose length does not match the segment count.
			return -1;
		}

		private void BuildDistMatrix()
		{
			dist_matrix = new double[alphabet_size, alphabet_size];

			// Since the matrix is symmetric, so we assign the top and bottom half at the same time
			for (byte i=0; i<alphabet_size; i++)
			{
				for (byte j=i; j<alphabet_size; j++)
				{
					if (j <= i+1)
						dist_matrix[i, j] = 0.0;
					else
						dist_matrix[i, j] = Math.Pow((breakpoints[i] - breakpoints[j-1]), 2);

					if (i != j)
						dist_matrix[j, i] = dist_matrix[i, j];
				}
			}
		}

		public bool ZeroDist(byte[] data1, byte[] data2)
		{
			if (data1.Length == data2.Length && data1.Length == num_seg)
			{
				for (byte i=0; i<num_seg; i++)
				{
					// Symbols differing by at most 1 have zero table distance, so this matches
					// MinDist == 0 without any arithmetic.
					if (Math.Abs(data1[i] - data2[i]) > 1)
						return false;
				}
				return true;
			}
			// A length mismatch counts as zero distance, so under option 3 that word is not
			// recorded.
			return true;
		}

		public bool IsMonotonic(byte[] data)
		{
			// y axis is bottom up while x axis is left to right
			// 0 = equal, 1 = increase, 2 = decrease
			byte EQUAL = 0;
			byte INC = 1;
			byte DEC = 2;

			byte current;
			byte last;
			// Assumes at least two segments, since data[1] is read.
			if (data.Length == num_seg)
			{
				// Initialize the last symbol value for the first comparison
				// only check from second pos forward
				if ((data[1] - data[0]) > 0)
					last = INC;
				else if ((data[1] - data[0]) < 0)
					last = DEC;
				else
					last = EQUAL;

				for (byte j=2; j<num_seg; j++)
				{
					if (data[j] - data[j-1] > 0)
						current = INC;
					else if (data[j] - data[j-1] < 0)
						current = DEC;
					else
						current = EQUAL;

					if (current != last && current != EQUAL && last != EQUAL)
						return false;

					// A flat step keeps the direction seen before it.
					if (current != EQUAL)
						last = current;
				}

				return true;
			}

			return true;
		}

		protected int GetGCD()
		{
			int m = time_series.Length;
			int n = num_seg;
	
			// Euclid's algorithm, with the remainder found from a floor quotient.
			while (n > 0)			// while n is great than 0
			{
				int q = (int)Math.Floor((double)m/(double)n);
				int r = m - (n * q);
				m = n;
				n = r;
			}	
			return m;
		}

		protected int GetLCM()
		{
			int gcd = GetGCD();
			int m = time_series.Length;
			int n = num_seg;
			// Dividing by the GCD before multiplying keeps the intermediate value small. Example:
			// 10 and 4 give 10 * (4/2) = 20.
			return (m * (n/gcd));
		}

		// orip_data must be the original data, and dup_amount is the time_series.Length/origi_data.Length
		protected double[] DupArray(double[] data, int dup)
		{
			int pos = 0;
			double[] NewArr = new double[data.Length * dup];

			for (int i=0; i<data.Length; i++)
			{
				for (int j=0; j<dup; j++)
				{
					NewArr[pos+j] = data[i];
				}
				pos += dup;
			}
			return NewArr;
		}

		public double[] Normalize()
		{
			double mean = Mean();
			double stdev = StdDev();
			double[] NormSeries = new double[time_series.Length];

			// If stdev = 0, this time series is a horizontal line, so we set stdev = 1
			if (stdev == 0)
				stdev = 1;

			for (int i=0; i<time_series.Length; i++)
			{
				NormSeries[i] = (time_series[i] - mean)/stdev;
			}

			return NormSeries;
		}

		public double StdDev()
		{
			// compute mean first
			double mean = Mean();

			// compute stdev
			double stdev = 0.0;

			for (int i=0; i<time_series.Length; i++)
			{
				stdev += Math.Pow((time_series[i] - mean), 2);
			}

			// Sample deviation with an n-1 divisor; a single point gives 0/0, which is NaN.
			stdev /= (time_series.Length - 1);
			return Math.Sqrt(stdev);
		}

		public double Mean(double[] data, int index1, int index2)
		{
			// Out-of-range indices throw. Reversed indices are swapped so either order averages
			// the same inclusive range.
			if (index1 < 0 || index2 < 0 || index1 >= data.Length || index2 >= data.Length)
				throw new Exception("Invalid index!");

			int temp;
			if (index1 > index2)
			{
				temp = index2;
				index2 = index1;
				index1 = temp;
			}

			double mean = 0.0;

			for (int i=index1; i<=index2; i++)
			{
				mean += data[i];
			}

			return (mean/(index2-index1+1));
		}

		public double Mean()
		{
			return Mean(time_series, 0, time_series.Length-1);
		}

		private double GetMax(double[] data)
		{
			double max = data[0];
			for (int i=1; i<data.Length; i++)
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
	}
}
