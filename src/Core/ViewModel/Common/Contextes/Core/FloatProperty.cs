namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Float property whose default value is 0.
	/// </summary>
	public class FloatProperty : Property<float>
	{
		#region Construction

		public FloatProperty()
		{
		}

		public FloatProperty(float value)
		: base(value)
		{
		}

		#endregion
	}
}
