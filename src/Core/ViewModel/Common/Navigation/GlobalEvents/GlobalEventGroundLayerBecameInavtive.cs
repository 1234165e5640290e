/*
 * Empty marker class whose type alone identifies this global event.
 */
using Assets.Core.Model.Common.Events;

namespace Assets.Core.ViewModel.Common.Navigation.GlobalEvents
{
	public class GlobalEventGroundLayerBecameInavtive
	{
	}
}
