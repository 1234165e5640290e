/*
 * Builds a ProfanityFilter from the whole-word, word-start and fragment lists in
 * AppModel.StringResources; a null list disables that kind of search.
 */
using Assets.Core.Model.Common.StringResources;

namespace Assets.Core.Model.Common.ProfanityFilter
{
	public static class ProfanityFilterFactory
	{
		public static ProfanityFilter Build()
		{
			var stringResources = AppModel.StringResources;
			return new ProfanityFilter(stringResources.ProfanityWords, stringResources.ProfanityWordStarts,
				stringResources.ProfanityWordParts);
		}
	}
}
