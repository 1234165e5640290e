/*
 * View model for a search box. ClickSearch trims the text and raises OnSearch with it, and it
 * records that a search is active, so clearing the box later raises OnSearch once with an empty
 * string. Enabling the context clears the text and the active flag.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class TextSearchControllContext : SimpleContext
    {
        public readonly StringProperty SearchText = new StringProperty();

        public event Action<string> OnSearch;

        private bool _searchInProgress;
        private string _searchString = string.Empty;

        public TextSearchControllContext()
        {
        }

        protected override void OnEnabled()
        {
            ResetSearchFlags();
        }

        public void ClickSearch()
        {
            // Because of the trim, input made only of spaces counts as empty.
            _searchString = SearchText.Value.Trim();

            if (string.IsNullOrEmpty(_searchString))
            {
                // An empty query with no active search does nothing; with an active search it
                // clears the box and reports an empty string once.
                if (!_searchInProgress) return;
                ResetSearchFlags();
                if (OnSearch != null)
                {
                    OnSearch(string.Empty);
                }
                return;
            }

            _searchInProgress = true;
            if (OnSearch != null)
            {
                OnSearch(_searchString);
            }
        }

        /// <summary>
        /// Public, so callers can clear the box without raising OnSearch.
        /// </summary>
        public void ResetSearchFlags()
        {
            _searchInProgress = false;
            _searchString = string.Empty;
            SearchText.Set(string.Empty);
        }
    }
}
