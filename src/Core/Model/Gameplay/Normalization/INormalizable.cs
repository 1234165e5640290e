/*
 * Returns the next event for a user at a given time, as an INEvent.
 */
using System;


namespace Assets.Core.Model.Gameplay.Normalization
{
	public interface INormalizable
	{
		INEvent GetNextEvent(UserEditGuard user, DateTime time);
	}
}
