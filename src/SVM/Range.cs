namespace SVM
{
	/// <summary>
	/// Each feature's min and max, and the bounds that Transform maps them onto.
	/// </summary>
	public class Range {
		private double[] min, max;
		private double lower, upper;

		public Range(double[] min, double[] max, double lower, double upper) {
			this.min = min;
			this.max = max;
			this.lower = lower;
			this.upper = upper;
		}

		// index is 0-based: the slot that Scaling.DetermineRange fills.
		public double Transform(double value, int index) {
			if(min[index] == max[index])
				return 0;
			return lower + (upper - lower) * (value - min[index]) / (max[index] - min[index]);
		}
	}
}
