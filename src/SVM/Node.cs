namespace SVM
{
	/// <summary>
	/// One feature of a sparse row: its 1-based index and its value.
	/// </summary>
	public class Node {
		public int Index;
		public double Value;

		public Node(int index, double value) {
			Index = index;
			Value = value;
		}
	}
}
