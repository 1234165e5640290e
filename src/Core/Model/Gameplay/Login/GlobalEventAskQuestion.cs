/*
 * A question to show, with callbacks for the chosen option or an error.
 */
using System;

namespace Assets.Core.Model.Gameplay.Login
{
	public class GlobalEventAskQuestion
	{
		public AskQuestionParams Params;
		public Action<QuestionOption> ResultCallback;
		public Action ErrorCallback;
	}
}
