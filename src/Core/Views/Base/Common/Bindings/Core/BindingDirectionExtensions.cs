/*
 * Maps a binding direction to whether changes in the view must be watched and whether the view
 * must be refreshed from the model.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	/// <summary>
	/// TwoWay counts for either direction.
	/// </summary>
	public static class BindingDirectionExtensions
	{
		public static bool NeedsViewTracking(this BindingDirection val)
		{
			return val == BindingDirection.TwoWay || val == BindingDirection.ViewToModelOnly;
		}

		public static bool NeedsViewUpdate(this BindingDirection val)
		{
			return val == BindingDirection.TwoWay || val == BindingDirection.ModelToViewOnly;
		}
	}
}
