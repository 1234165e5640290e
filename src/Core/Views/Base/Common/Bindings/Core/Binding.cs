/*
 * A binding with one serialized Path, which it registers with its base class.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	public class Binding : BaseBinding
	{
		public BindingPath Path;

		protected override void RegisterPaths()
		{
			RegisterPath(ref Path);
		}
	}
}
