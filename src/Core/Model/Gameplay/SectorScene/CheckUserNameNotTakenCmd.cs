/*
 * Asks the server whether a name is free, throwing locally for a null or empty name before any
 * request is built. The reply says whether the name is invalid or taken and suggests alternatives;
 * OnOk stores nothing.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;

using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
	public class CheckUserNameNotTakenCmd
		: GameCmd< string, CheckUserNameNotTakenCmd.Output >
	{
		public CheckUserNameNotTakenCmd( string newName )
		{
			if ( string.IsNullOrEmpty( newName ) )
			{
				throw new ClientLogicException( 
					ErrorCode.Sector_InvalidName, 
					"Invalid sector name." );
			}

			this.Init( "CheckUserNameNotTaken", newName );
		}
		
		protected override void OnOk( Output result )
		{
		}

		public class Output
		{
			[Json( "i" )] 
			public bool InvalidName;

			[Json( "t" )] 
			public bool Taken;

			[Json( "a" )] 
			public string[] AlternativeNames;
		}
	}
}
