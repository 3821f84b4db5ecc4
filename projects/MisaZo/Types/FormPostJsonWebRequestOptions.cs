/*
 * Adds no members; its constructors either start empty or pass a source options object to the base
 * constructor.
 */
namespace MisaZo.Types
{
    public class FormPostJsonWebRequestOptions : WebRequestOptionsBase
    {
        public FormPostJsonWebRequestOptions()
        {
        }

        public FormPostJsonWebRequestOptions(ApiJsonPostJsonWebRequestOptions source) : base(source)
        {
        }

        public FormPostJsonWebRequestOptions(WebRequestOptionsBase source) : base(source)
        {
        }
    }

}
