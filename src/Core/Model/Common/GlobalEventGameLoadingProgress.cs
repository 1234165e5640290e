/*
 * Defines a fixed set of loading-stage markers as static instances of a class with a private
 * constructor. No other instances can exist, so values are compared by reference. Each field is a
 * distinct object with no data, and its meaning comes only from which field it is. The declared
 * order is not stored, so code that needs stage ordering cannot read it from these objects.
 */
namespace Assets.Core.Model.Common
{
  public class GlobalEventGameLoadingProgress
  {
    #region Constructors and Destructors

    private GlobalEventGameLoadingProgress()
    {
    }

    #endregion

    #region Static Fields

    public static readonly GlobalEventGameLoadingProgress BundlesLoading = new GlobalEventGameLoadingProgress ();
    public static readonly GlobalEventGameLoadingProgress Authenticating = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress CheckCredentials = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress Authenticated = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress ModelStarting = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress ModelStarted = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress Redirecting = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress SingIn = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress DelayedBundlesLoading = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress MainSceneLoading = new GlobalEventGameLoadingProgress ();

    public static readonly GlobalEventGameLoadingProgress SectorSceneLoading = new GlobalEventGameLoadingProgress ();

    #endregion
  }
}
