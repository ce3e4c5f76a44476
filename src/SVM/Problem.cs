using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SVM
{
	/// <summary>
	/// Labelled sparse rows, as in libsvm's data files.
	/// </summary>
	public class Problem {
		public int Count;
		public double[] Y;
		public Node[][] X;
		public int MaxIndex;

		public Problem(int count, double[] y, Node[][] x, int maxIndex) {
			Count = count;
			Y = y;
			X = x;
			MaxIndex = maxIndex;
		}

		internal static double ToDouble(string s) {
			return double.Parse(s, CultureInfo.InvariantCulture);
		}

		// "index:value" pairs from position start of the split line.
		internal static Node[] ReadNodes(string[] parts, int start) {
			Node[] nodes = new Node[parts.Length - start];
			for(int i=start;i < parts.Length;i++) {
				string[] pair = parts[i].Split(':');
				nodes[i-start] = new Node(int.Parse(pair[0]), ToDouble(pair[1]));
			}
			return nodes;
		}

		/// <summary>
		/// Reads libsvm's data format: a row a line, "label index:value ...".
		/// </summary>
		public static Problem Read(string file) {
			List<double> y = new List<double>();
			List<Node[]> x = new List<Node[]>();
			int maxIndex = 0;
			foreach(string line in File.ReadAllLines(file)) {
				string[] parts = line.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
				if(parts.Length == 0) continue;
				y.Add(ToDouble(parts[0]));
				Node[] nodes = ReadNodes(parts, 1);
				foreach(Node n in nodes)
					maxIndex = Math.Max(maxIndex, n.Index);
				x.Add(nodes);
			}
			return new Problem(y.Count, y.ToArray(), x.ToArray(), maxIndex);
		}
	}
}
