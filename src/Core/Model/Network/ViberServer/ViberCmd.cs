namespace Assets.Core.Model.Network.ViberServer
{
    /// <summary>
    /// A Viber apps API call with TIn sent as JSON and its TOut reply handed to OnOk.
    /// </summary>
    public abstract class ViberCmd<TIn, TOut> : BaseViberCmd<ViberRequest<TIn>, ViberResponse<TOut>>
        where TOut : ViberDto
    {
        protected ViberRequest<TIn> Init(string method, TIn data)
        {
            var request = new ViberRequest<TIn>(method, data);
            Request = request;
            return request;
        }

        protected abstract void OnOk(TOut result);

        protected sealed override void OnOk()
        {
            OnOk(Response.Dto);
        }
    }
}
