/*
 * Subclasses call Init with a method name to build the request. The sealed parameterless OnOk then
 * hands the typed Response.Dto to OnOk(TOut).
 */
namespace Assets.Core.Model.Common.CrossPromotion
{
    public abstract class CrossPromoCmd<TOut> : BaseCrossPromoCmd<CrossPromoRequest, CrossPromoResponse<TOut>>
    {
        protected abstract void OnOk(TOut result);

        protected CrossPromoCmd()
        {            
        }

        protected CrossPromoRequest Init(string method)
        {
            // Replaces any earlier request, and returns it so the caller can chain AddParam calls.
            Request = new CrossPromoRequest(method);
            return Request;
        }

        protected sealed override void OnOk()
        {
            OnOk(Response.Dto);
        }
    }
}
