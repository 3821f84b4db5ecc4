/*
 * Response-reading request options with no members of their own. Apart from the empty constructor,
 * each overload passes its source options object to a base constructor.
 */
namespace MisaZo.Types
{
    public class FormPostWebRequestOptions : ReadResponseWebRequestOptionsBase
    {
        public FormPostWebRequestOptions()
        {
        }
        public FormPostWebRequestOptions(ReadResponseWebRequestOptionsBase source) : base(source)
        {
        }
        public FormPostWebRequestOptions(WebRequestOptionsBase source) : base(source)
        {
        }
        public FormPostWebRequestOptions(FormPostWebRequestOptions source) : base(source)
        {
        }
    }
}
