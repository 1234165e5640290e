namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Long property whose default value is 0.
	/// </summary>
	public class LongProperty : Property<long>
	{
		#region Construction

		public LongProperty()
		{
		}

		public LongProperty(long value)
		: base(value)
		{
		}

		#endregion
	}
}
