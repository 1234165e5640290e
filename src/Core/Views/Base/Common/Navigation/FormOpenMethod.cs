/*
 * Serializable form transition modes: Clean 0, PrevPage 1 and NextPage 2.
 */
using System;

namespace Assets.Core.Views.Base.Common.Navigation {
	[Serializable]
    public enum FormOpenMethod {
		Clean,
		PrevPage,
		NextPage
	}
}
