/*
 * Defines the SVM and kernel type enums, a prediction routine and a feature-scaling helper.
 * Prediction runs a model over every sample of a problem, writes one result line per sample to a
 * file, and returns the fraction of samples whose prediction equals the label. Scaling first finds
 * each feature's minimum and maximum over a problem. It then builds a new problem whose values are
 * mapped through the resulting Range.
 */
using System;
using System.IO;

namespace SVM
{
	public enum SvmType { C_SVC, NU_SVC, ONE_CLASS, EPSILON_SVR, NU_SVR };

	/* kernel_type */
	public enum KernelType {
		LINEAR = 0,
		POLY = 1,
		RBF = 2,
		SIGMOID = 3
	};
	public static class Prediction {
			public static double Predict(Problem problem, string outputFile, Model model, bool predict_probability)
			{
				
				int correct = 0;
				int total = 0;
				double error = 0;
				double sump = 0, sumt = 0, sumpp = 0, sumtt = 0, sumpt = 0;

				System.IO.StreamWriter output = new System.IO.StreamWriter(outputFile);
				SvmType svm_type = Procedures.svm_get_svm_type(model);
				int nr_class = Procedures.svm_get_nr_class(model);
				int[] labels = new int[nr_class];
				double[] prob_estimates = null;
				int j;

				if(predict_probability)
				{
					if(svm_type == SvmType.EPSILON_SVR || svm_type == SvmType.NU_SVR)
					{
						Console.WriteLine("Prob. model for test data: target value = predicted value + z,\nz: Laplace distribution e^(-|z|/sigma)/(2sigma),sigma=" + Procedures.svm_get_svr_probability(model));
					}
					else
					{
						// The header row is written only for classification with probabilities, so
						// the per-class columns below can be matched to labels.
						Procedures.svm_get_labels(model, labels);
						prob_estimates = new double[nr_class];
						output.Write("labels");
						for(j=0;j<nr_class;j++)
							output.Write(" " + labels[j]);
						output.Write("\n");
					}
				}

				for(int i=0;i<problem.Count;i++)
				{
					double target = problem.Y[i];
					Node[] x= problem.X[i];
						
					double v;
					// Probability output applies only to the two classifier types; for regression
					// or one-class models with the flag set, the plain prediction is written.
					if(predict_probability && (svm_type == SvmType.C_SVC || svm_type == SvmType.NU_SVC))
					{
						v = Procedures.svm_predict_probability(model, x, prob_estimates);
						output.Write(v + " ");
						for(j=0;j<nr_class;j++)
							output.Write(prob_estimates[j] + " ");
						output.Write("\n");
					}
					else
					{
						v = Procedures.svm_predict(model, x);
						output.Write(v + "\n");
					}
					
					// A sample counts as correct only when the prediction equals the target
					// exactly.
					if(v == target)
						++correct;
					error += (v-target)*(v-target);
					sump += v;
					sumt += target;
					sumpp += v*v;
					sumtt += target*target;
					sumpt += v*target;
					++total;
				}
				
				output.Close();
				// With an empty problem this is 0.0 / 0, which gives NaN.
				return (double)correct / total;
			}

		private static void exit_with_help() {
			Console.Error.Write(
			 "usage: svm_predict [options] test_file model_file output_file\n"
			+"options:\n"
			+"-b probability_estimates: whether to predict probability estimates, 0 or 1 (default 0); one-class SVM not supported yet\n");

			Environment.Exit(1);
		}

		[Obsolete("Use the other version of Predict() instead")]
		public static void Predict(params string[] args) {

			int i;

			// default values
			bool predict_probability = false;

			// parse options
			for(i=0;i<args.Length;i++)
			{
				// Each option is a dash flag followed by its value, and parsing stops at the first
				// argument without a dash. For "-b 1 t m o", the flag is read at i=0 and ++i moves
				// to its value. The loop then stops at i=2 on "t".
				if (args[i][0] != '-') break;
				++i;
				switch(args[i-1][1])
				{
					case 'b':
						predict_probability = (int.Parse(args[i]) == 1);
						break;
					default:
						throw new ArgumentException("Unknown option");
				}
			}

			// Three positional arguments (test, model, output) must follow the options.
			if (i + 2 >= args.Length) 
				throw new ArgumentException("No input, model and output files provided");

			Problem problem = Problem.Read(args[i]);
			Model model = Model.Read(args[i+1]);

			Predict(problem, args[i+2], model, predict_probability);
		}
	}

	public static class Scaling {
		public const int DEFAULT_LOWER_BOUND = -1;
		public const int DEFAULT_UPPER_BOUND = 1;

		public static Range DetermineRange(Problem prob) {
			return DetermineRange(prob, DEFAULT_LOWER_BOUND, DEFAULT_UPPER_BOUND);
		}

		public static Range DetermineRange(Problem prob, double lowerBound, double upperBound) {
			double[] minValues = new double[prob.MaxIndex];
			double[] maxValues = new double[prob.MaxIndex];
			for(int i=0;i < prob.MaxIndex;i++) {
				// A feature that never occurs keeps these extreme starting values.
				minValues[i] = Double.MaxValue;
				maxValues[i] = Double.MinValue;
			}
			
			for(int i=0;i < prob.Count;i++) {
				for (int j=0;j < prob.X[i].Length;j++) {
					// Node indices are 1-based, so every Index must lie in 1..MaxIndex to land in
					// the arrays.
					minValues[prob.X[i][j].Index - 1] = Math.Min(minValues[prob.X[i][j].Index - 1], prob.X[i][j].Value);
					maxValues[prob.X[i][j].Index - 1] = Math.Max(maxValues[prob.X[i][j].Index - 1], prob.X[i][j].Value);
				}
			}
			
			return new Range(minValues, maxValues, lowerBound, upperBound);
		}

		public static Problem Scale(Problem prob, Range range) 
		{
			// Builds a separate problem with new nodes: labels and indices are copied and only
			// values pass through Transform, which gets the zero-based feature slot.
			Problem scaled = new Problem(prob.Count, new double[prob.Count], new Node[prob.Count][], prob.MaxIndex); 

			for (int i = 0;i < scaled.Count; i++) {
				scaled.X[i] = new Node[prob.X[i].Length];
				for (int j = 0; j < scaled.X[i].Length; j++)
					scaled.X[i][j] = new Node(prob.X[i][j].Index, range.Transform(prob.X[i][j].Value, prob.X[i][j].Index - 1));
				scaled.Y[i] = prob.Y[i];
			}

			return scaled;
		}
	}
}
