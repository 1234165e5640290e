namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Integer property whose default value is 0.
	/// </summary>
	public class IntProperty : Property<int>
	{
		#region Construction

		public IntProperty()
		{
		}

		public IntProperty(int value)
		: base(value)
		{
		}

		#endregion
	}
}
