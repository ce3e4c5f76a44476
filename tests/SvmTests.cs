/*
 * Runs prediction on files under data/ and compares the written output with libsvm's saved output,
 * number by number and within a tolerance. Also checks the accuracy, the option-parser entry point
 * and feature scaling.
 */
using System;
using System.IO;
using System.Linq;
using SVM;
using Xunit;

public class SvmTests
{
	// Each line's numbers, so that "%g" and C#'s own formatting compare equal.
	static double[][] Numbers(string file)
	{
		// The word labels is dropped, so the header "labels 1 2 3" compares as 1 2 3; any other
		// word throws FormatException.
		return File.ReadAllLines(file).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
			.Where(w => w != "labels").Select(w => double.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
	}

	static void AssertSameAsLibsvm(string expectedFile, string outputFile, double tolerance)
	{
		double[][] expected = Numbers(expectedFile), actual = Numbers(outputFile);
		Assert.Equal(expected.Length, actual.Length);
		for (int i = 0; i < expected.Length; i++)
		{
			Assert.Equal(expected[i].Length, actual[i].Length);
			for (int j = 0; j < expected[i].Length; j++)
				Assert.True(Math.Abs(expected[i][j] - actual[i][j]) < tolerance, $"line {i}, column {j}: {expected[i][j]} != {actual[i][j]}");
		}
	}

	[Fact]
	public void PredictsClassProbabilitiesAsLibsvm()
	{
		string output = Path.GetTempFileName();
		double accuracy = Prediction.Predict(Problem.Read("data/class.test"), output, Model.Read("data/class.model"), true);
		Assert.Equal(1.0, accuracy);
		Assert.StartsWith("labels 1 2 3\n", File.ReadAllText(output));
		AssertSameAsLibsvm("data/class.expected", output, 1e-5);
	}

	[Fact]
	public void PredictsClassesByVoting()
	{
		string output = Path.GetTempFileName();
		Problem problem = Problem.Read("data/class.test");
		Assert.Equal(1.0, Prediction.Predict(problem, output, Model.Read("data/class.model"), false));
		// Without probabilities, each output line holds only the predicted label, so the lines
		// equal the rows' labels.
		Assert.Equal(problem.Y, Numbers(output).Select(l => l.Single()));
	}

	[Fact]
	public void PredictsRegressionAsLibsvm()
	{
		string output = Path.GetTempFileName();
		Model model = Model.Read("data/svr.model");
		Assert.Equal(0.0, Prediction.Predict(Problem.Read("data/svr.test"), output, model, true));
		AssertSameAsLibsvm("data/svr.expected", output, 1e-9);
		// svm_get_svr_probability returns ProbA[0], so this checks the model's probA value to 6
		// decimals.
		Assert.Equal(0.323487, Procedures.svm_get_svr_probability(model), 6);
	}

#pragma warning disable 618
	[Fact]
	public void PredictsThroughTheOptionParser()
	{
		string output = Path.GetTempFileName();
		// Warning 618 is off because this string-option overload is marked obsolete; an unknown
		// option or too few arguments throws ArgumentException.
		Prediction.Predict("-b", "1", "data/class.test", "data/class.model", output);
		AssertSameAsLibsvm("data/class.expected", output, 1e-5);
		Assert.Throws<ArgumentException>(() => Prediction.Predict("-x", "1", "data/class.test", "data/class.model", output));
		Assert.Throws<ArgumentException>(() => Prediction.Predict("-b", "1"));
	}
#pragma warning restore 618

	[Fact]
	public void ScalesSparseRowsIntoTheBounds()
	{
		// Feature 2 is left out of the first row and feature 1 of the second.
		Problem problem = new Problem(3, new double[] { 1, 2, 3 }, new[] {
			new[] { new Node(1, 5), new Node(3, -2) },
			new[] { new Node(2, 10), new Node(3, 4) },
			new[] { new Node(1, 7), new Node(2, 20), new Node(3, 1), new Node(4, 9) } }, 4);
		Problem scaled = Scaling.Scale(problem, Scaling.DetermineRange(problem));
		// Feature 1 spans 5 to 7 and feature 3 spans -2 to 4, so 5 and -2 map to -1; features left
		// out of a row stay left out.
		Assert.Equal(new[] { -1.0, -1 }, scaled.X[0].Select(n => n.Value));
		Assert.Equal(new[] { -1.0, 1 }, scaled.X[1].Select(n => n.Value));
		// In row 3, 7 and 20 are the maxima, 1 on feature 3 lands midway at 0, and feature 4, seen
		// once, has min equal to max and maps to 0.
		Assert.Equal(new[] { 1.0, 1, 0, 0 }, scaled.X[2].Select(n => n.Value));
		Assert.Equal(new[] { 1, 2, 3, 4 }, scaled.X[2].Select(n => n.Index));
		Assert.Equal(problem.Y, scaled.Y);

		scaled = Scaling.Scale(problem, Scaling.DetermineRange(problem, 0, 10));
		// Bounds of 0 to 10 scale the same row: 1 on feature 3 becomes 5, and feature 4 still
		// gives 0.
		Assert.Equal(new[] { 10.0, 10, 5, 0 }, scaled.X[2].Select(n => n.Value));
	}
}
