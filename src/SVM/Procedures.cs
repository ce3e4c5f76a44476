using System;

namespace SVM
{
	/// <summary>
	/// Prediction with a trained model, as libsvm predicts.
	/// </summary>
	public static class Procedures {
		public static SvmType svm_get_svm_type(Model model) {
			return model.SvmType;
		}

		public static int svm_get_nr_class(Model model) {
			return model.NumberOfClasses;
		}

		public static void svm_get_labels(Model model, int[] labels) {
			if(model.Labels != null)
				Array.Copy(model.Labels, labels, model.NumberOfClasses);
		}

		// The sigma of the Laplace distribution of an SVR model's errors.
		public static double svm_get_svr_probability(Model model) {
			return model.ProbA[0];
		}

		private static double dot(Node[] x, Node[] y) {
			double sum = 0;
			int i = 0, j = 0;
			while(i < x.Length && j < y.Length) {
				if(x[i].Index == y[j].Index)
					sum += x[i++].Value * y[j++].Value;
				else if(x[i].Index > y[j].Index)
					j++;
				else
					i++;
			}
			return sum;
		}

		private static double kernel(Model model, Node[] x, Node[] y) {
			switch(model.KernelType) {
				case KernelType.POLY:
					return Math.Pow(model.Gamma * dot(x, y) + model.Coef0, model.Degree);
				case KernelType.RBF:
					return Math.Exp(-model.Gamma * (dot(x, x) + dot(y, y) - 2 * dot(x, y)));
				case KernelType.SIGMOID:
					return Math.Tanh(model.Gamma * dot(x, y) + model.Coef0);
				default:
					return dot(x, y);
			}
		}

		// Fills one decision value a pair of classes (i < j, in label order) and returns the
		// prediction: the most voted label, the sign for ONE_CLASS, the value for regression.
		private static double predict_values(Model model, Node[] x, double[] decValues) {
			Node[][] sv = model.SupportVectors;
			double[] kvalue = new double[sv.Length];
			for(int i=0;i < sv.Length;i++)
				kvalue[i] = kernel(model, x, sv[i]);

			if(model.SvmType == SvmType.ONE_CLASS || model.SvmType == SvmType.EPSILON_SVR || model.SvmType == SvmType.NU_SVR) {
				double sum = -model.Rho[0];
				for(int i=0;i < sv.Length;i++)
					sum += model.Coefficients[i][0] * kvalue[i];
				decValues[0] = sum;
				if(model.SvmType == SvmType.ONE_CLASS)
					return sum > 0 ? 1 : -1;
				return sum;
			}

			int nr_class = model.NumberOfClasses;
			int[] start = new int[nr_class];
			for(int i=1;i < nr_class;i++)
				start[i] = start[i-1] + model.NumberOfSVPerClass[i-1];
			double[] vote = new double[nr_class];
			int p = 0;
			for(int i=0;i < nr_class;i++) {
				for(int j=i+1;j < nr_class;j++) {
					double sum = -model.Rho[p];
					for(int k=0;k < model.NumberOfSVPerClass[i];k++)
						sum += model.Coefficients[start[i]+k][j-1] * kvalue[start[i]+k];
					for(int k=0;k < model.NumberOfSVPerClass[j];k++)
						sum += model.Coefficients[start[j]+k][i] * kvalue[start[j]+k];
					decValues[p++] = sum;
					vote[sum > 0 ? i : j]++;
				}
			}
			return model.Labels[argmax(vote)];
		}

		private static int argmax(double[] values) {
			int best = 0;
			for(int i=1;i < values.Length;i++)
				if(values[i] > values[best])
					best = i;
			return best;
		}

		public static double svm_predict(Model model, Node[] x) {
			int nr_class = model.NumberOfClasses;
			return predict_values(model, x, new double[nr_class * (nr_class - 1) / 2]);
		}

		// The probability that the decision value dec belongs to the first class of its pair
		// (Platt's sigmoid with the model's A and B), computed so that exp cannot overflow.
		private static double sigmoid_predict(double dec, double A, double B) {
			double fApB = dec * A + B;
			if(fApB >= 0)
				return Math.Exp(-fApB) / (1.0 + Math.Exp(-fApB));
			return 1.0 / (1 + Math.Exp(fApB));
		}

		// Pairwise coupling (Wu, Lin and Weng, 2004, second method): the p that minimises
		// sum over i, j != i of (r[j][i] p[i] - r[i][j] p[j])^2 with p summing to 1.
		private static void multiclass_probability(int k, double[,] r, double[] p) {
			double[,] Q = new double[k, k];
			double[] Qp = new double[k];
			double eps = 0.005 / k;
			for(int t=0;t < k;t++) {
				p[t] = 1.0 / k;
				for(int j=0;j < k;j++) {
					if(j == t) continue;
					Q[t, t] += r[j, t] * r[j, t];
					Q[t, j] = -r[j, t] * r[t, j];
				}
			}
			for(int iter=0;iter < Math.Max(100, k);iter++) {
				double pQp = 0;
				for(int t=0;t < k;t++) {
					Qp[t] = 0;
					for(int j=0;j < k;j++)
						Qp[t] += Q[t, j] * p[j];
					pQp += p[t] * Qp[t];
				}
				double maxError = 0;
				for(int t=0;t < k;t++)
					maxError = Math.Max(maxError, Math.Abs(Qp[t] - pQp));
				if(maxError < eps)
					break;
				for(int t=0;t < k;t++) {
					double diff = (-Qp[t] + pQp) / Q[t, t];
					p[t] += diff;
					pQp = (pQp + diff * (diff * Q[t, t] + 2 * Qp[t])) / (1 + diff) / (1 + diff);
					for(int j=0;j < k;j++) {
						Qp[j] = (Qp[j] + diff * Q[t, j]) / (1 + diff);
						p[j] /= 1 + diff;
					}
				}
			}
		}

		/// <summary>
		/// Predicts and fills probEstimates with a probability a class, in label order. A model
		/// trained without probabilities (or not for classification) predicts as svm_predict.
		/// </summary>
		public static double svm_predict_probability(Model model, Node[] x, double[] probEstimates) {
			if((model.SvmType != SvmType.C_SVC && model.SvmType != SvmType.NU_SVC) || model.ProbA == null || model.ProbB == null)
				return svm_predict(model, x);

			int nr_class = model.NumberOfClasses;
			double[] decValues = new double[nr_class * (nr_class - 1) / 2];
			predict_values(model, x, decValues);

			const double minProb = 1e-7;
			double[,] pairwise = new double[nr_class, nr_class];
			int k = 0;
			for(int i=0;i < nr_class;i++) {
				for(int j=i+1;j < nr_class;j++) {
					double prob = sigmoid_predict(decValues[k], model.ProbA[k], model.ProbB[k]);
					pairwise[i, j] = Math.Min(Math.Max(prob, minProb), 1 - minProb);
					pairwise[j, i] = 1 - pairwise[i, j];
					k++;
				}
			}
			if(nr_class == 2) {
				probEstimates[0] = pairwise[0, 1];
				probEstimates[1] = pairwise[1, 0];
			}
			else
				multiclass_probability(nr_class, pairwise, probEstimates);
			return model.Labels[argmax(probEstimates)];
		}
	}
}
