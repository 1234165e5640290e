using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Viber
{
	/// <summary>
	/// Viber account info: name and photo from viber profile
	/// </summary>
	public class ViberAccountInfo
	{
		public string Id;
		public string Name;
		public string PhotoId;
	}

	/// <summary>
	/// Server might add fields for other contact data sources: Sender
	/// and Host means host app address book of sender saves 
	/// The address book of the user launching the request is saved in AppAddressBook field
	/// </summary>
	public class ViberContactData
	{
		/// <summary>
		/// Name of picture
		/// </summary>
		[JsonAttribute("Photo")]
		public string PhotoId;
		[JsonAttribute("Name")]
		public string Name;
		/// <summary>
		/// Only contacts with Has set to true are sent to the auth server for game account mapping.
		/// </summary>
		[JsonAttribute("Has")]
		public bool Has;
	}
}
