using System;
using System.Collections.Generic;
using System.IO;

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
		internal double[][] Coefficients; // [NumberOfClasses-1][support vector]

		private static double[] ToDoubles(string[] parts) {
			return Array.ConvertAll(parts, Problem.ToDouble);
		}

		public static Model Read(string file) {
			Model model = new Model();
			string[] lines = File.ReadAllLines(file);
			int i = 0;
			for(;lines[i].Trim() != "SV";i++) {
				string[] parts = lines[i].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				string[] values = new string[parts.Length - 1];
				Array.Copy(parts, 1, values, 0, values.Length);
				switch(parts[0]) {
					case "svm_type":
						model.SvmType = (SvmType)Enum.Parse(typeof(SvmType), values[0], true);
						break;
					case "kernel_type":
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
			List<Node[]> vectors = new List<Node[]>();
			List<double[]> rows = new List<double[]>();
			for(i++;i < lines.Length;i++) {
				string[] parts = lines[i].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				if(parts.Length == 0) continue;
				double[] row = new double[count];
				for(int k=0;k < count;k++)
					row[k] = Problem.ToDouble(parts[k]);
				rows.Add(row);
				vectors.Add(Problem.ReadNodes(parts, count));
			}
			model.SupportVectors = vectors.ToArray();
			model.Coefficients = new double[count][];
			for(int k=0;k < count;k++) {
				model.Coefficients[k] = new double[rows.Count];
				for(int v=0;v < rows.Count;v++)
					model.Coefficients[k][v] = rows[v][k];
			}
			return model;
		}
	}
}
