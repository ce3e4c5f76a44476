using System;
using SVM;

// Example: predicts a libsvm data file with a libsvm model and prints the accuracy.
// usage: Predict.exe data_file model_file output_file
static class Program
{
	static void Main(string[] args)
	{
		Problem problem = Problem.Read(args[0]);
		Model model = Model.Read(args[1]);
		double accuracy = Prediction.Predict(problem, args[2], model, false);
		Console.WriteLine("Accuracy = " + accuracy * 100 + "% (" + problem.Count + " rows)");
	}
}
