/*
 * Turns a libsvm model text file into a Model whose fields Procedures reads to predict. The file
 * has header lines, each a keyword and its values, up to a line reading SV. After that comes one
 * line for each support vector: its coefficients, then its index:value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SVM
{
	/// <summary>
	/// A trained model, read from libsvm's model file.
	/// </summary>
	public class Model {
		internal SvmType SvmType;
		internal KernelType KernelType;
		internal int Degree;
		internal double Gamma, Coef0;
		internal int NumberOfClasses;
		internal double[] Rho;
		internal int[] Labels;
		internal double[] ProbA, ProbB;
		internal int[] NumberOfSVPerClass;
		internal Node[][] SupportVectors;
		internal double[][] Coefficients; // [support vector][classifier]

		private static double[] ToDoubles(string[] parts) {
			return Array.ConvertAll(parts, Problem.ToDouble);
		}

		public static Model Read(string file) {
			Model model = new Model();
			string[] lines = File.ReadAllLines(file);
			int i = 0;
			// A file with no SV line runs the index past the end and throws
			// IndexOutOfRangeException.
			for(;lines[i].Trim() != "SV";i++) {
				string[] parts = lines[i].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				string[] values = parts.Skip(1).ToArray();
				// Keywords not listed here are skipped.
				switch(parts[0]) {
					case "svm_type":
						model.SvmType = (SvmType)Enum.Parse(typeof(SvmType), values[0], true);
						break;
					case "kernel_type":
						// The name's position in this list becomes the enum value, so rbf gives 2;
						// a name not listed gives -1.
						model.KernelType = (KernelType)Array.IndexOf(new string[] {"linear", "polynomial", "rbf", "sigmoid"}, values[0]);
						break;
					case "degree": model.Degree = int.Parse(values[0]); break;
					case "gamma": model.Gamma = Problem.ToDouble(values[0]); break;
					case "coef0": model.Coef0 = Problem.ToDouble(values[0]); break;
					case "nr_class": model.NumberOfClasses = int.Parse(values[0]); break;
					case "rho": model.Rho = ToDoubles(values); break;
					case "label": model.Labels = Array.ConvertAll(values, int.Parse); break;
					case "probA": model.ProbA = ToDoubles(values); break;
					case "probB": model.ProbB = ToDoubles(values); break;
					case "nr_sv": model.NumberOfSVPerClass = Array.ConvertAll(values, int.Parse); break;
				}
			}

			// Each row: one coefficient a classifier, then the vector's index:value pairs.
			int count = model.NumberOfClasses - 1;
			// Each row holds nr_class - 1 coefficients: with 3 classes, "0.5 -1 1:0.2 4:1" gives
			// coefficients 0.5 and -1, and its nodes start at position 2.
			List<Node[]> vectors = new List<Node[]>();
			List<double[]> coefficients = new List<double[]>();
			for(i++;i < lines.Length;i++) {
				string[] parts = lines[i].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				// Blank lines, such as a trailing one, add no empty support vector.
				if(parts.Length == 0) continue;
				coefficients.Add(ToDoubles(parts.Take(count).ToArray()));
				vectors.Add(Problem.ReadNodes(parts, count));
			}
			model.SupportVectors = vectors.ToArray();
			model.Coefficients = coefficients.ToArray();
			return model;
		}
	}
}
