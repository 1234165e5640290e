namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Double property whose default value is 0.
	/// </summary>
	public class DoubleProperty : Property<double>
	{
		#region Construction

		public DoubleProperty()
		{
		}

		public DoubleProperty(double value)
		: base(value)
		{
		}

		#endregion
	}
}
