/*
 * Reads the device network state through the main-thread dispatcher and reports it through the
 * command's notifier. An exception while reading yields NetworkState.Error. OnOk and OnFinished
 * are signaled after both outcomes, so callers always receive a result.
 */
using System.Reflection;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Common.Logging.NetworkErrors
{
  public class GetNetworkStateCmd : WrapperCmd<NetworkState>
  {
    public GetNetworkStateCmd() : base("GetNetworkState") {}

    static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

    public override void Execute()
    {
      Notifier.OnStarting ();

      AppModel.MainThread.DispatchOrEnqueue ("GetNetworkStateCmd.GetNetworkState", () =>
      {
        try
        {
          ResultDto = DeviceManager.GetNetworkState ();
        }
        catch (System.Exception ex)
        {
          Log.Error ("GetNetworkState() exception", ex);
          ResultDto = NetworkState.Error;
        }

        Notifier.OnOk ();
        Notifier.OnFinished ();
      });
    }
  }
}
