/*
 * Modes 0 to 4; NotShow = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum ShowOnLoginMode
	{
		NotShow = 0,
		Show = 1,
		ShowIfNotRead = 2,
        ShowOnFirst = 3,
        ShowOnFirstIfNotRead = 4
	}
}
