/*
 * Tags alliance commands with the alliance analytics category and sends success to OnOkFull or
 * OnOkPartial, according to the FullAllianceRefresh flag set while the response was parsed.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Network.GameServer
{
	public abstract class BaseAllianceCmd<TIn, TOut> : BaseGameCmd<AllianceRequest<TIn>, AllianceResponse<TOut>>
	{
		protected BaseAllianceCmd ()
		{
			EventCategory = EventCategory.Alliance;
		}
		
		protected virtual void OnOkFull ()
		{
		}
		
		protected virtual void OnOkPartial ()
		{
		}
		
		protected sealed override void OnOk ()
		{
			if (Response.FullAllianceRefresh)
			{
				OnOkFull();
			}
			else
			{
				OnOkPartial();
			}
		}
	}
}
