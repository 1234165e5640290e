/*
 * Action codes in bands: replacements at 1 to 3, then 10 and 20, then 100 and 200, and
 * CallGameServerMethod at 10000; the value 0 names none.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public enum DeviceAuthActionType
    {
        ReplaceClusterBlock	= 1,
        ReplaceClusterConnectionData = 2,
        ReplaceStateTransparendData = 3,

        SetCurrentCluster = 10,
        AskQuestion = 20,
        
        SendToServer	 = 100,
        SaveState        = 200,

        CallGameServerMethod = 10000,
    }
}
