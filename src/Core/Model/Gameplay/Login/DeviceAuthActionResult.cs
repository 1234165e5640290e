/*
 * Reply to an asked question: the question Id, the selected option id, and transparent data.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class DeviceAuthActionResult
	{
		[JsonAttribute("q")]
		public AskQuestionResultParams AskQuestionParams;
	}

	public class AskQuestionResultParams
	{
		[JsonAttribute("i")]
		public int Id;
		[JsonAttribute("s")]
		public int SelectedOptionId;
		[JsonAttribute("p")]
		public string TransparentData;
	}
}
