/*
 * One row of the flag points weight list: a weight category id and its point value, copied from a
 * Params struct by Set.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class FlagPointsWeightItemContext : SimpleContext, ISettableContext<FlagPointsWeightItemContext.Params>
	{
		public readonly IntProperty FlagWeightCategoryId = new IntProperty();

		public readonly IntProperty Value = new IntProperty();

		/// <summary>
		/// Params is a struct, so data cannot be null here.
		/// </summary>
		public void Set(Params data)
		{
			FlagWeightCategoryId.Set(data.FlagWeightCategoryId);
			Value.Set(data.Value);
		}

		public struct Params
		{
			public int FlagWeightCategoryId;

			public int Value;
		}
	}
}
