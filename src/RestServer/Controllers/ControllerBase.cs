/*
 * Common base for the REST controllers. It holds the Application they act on and offers a SIP URI
 * check that rejects bad input with 400 Bad Request.
 */
using System.Net.Http;
using System.Web.Http;
using Microsoft.Rtc.Signaling;

namespace TorroVo.RestServer.Controllers
{
    public class ControllerBase : ApiController
    {
        protected readonly Application _app;

        public ControllerBase(Application app)
        {
            _app = app;
        }

        protected void ValidateSipUri(string sipUri)
        {
            // A null or empty value fails first with 'Empty SIP URI'. Otherwise the text must
            // parse with SipUriParser, or the request ends with 'Invalid SIP URI'.
            if (string.IsNullOrEmpty(sipUri))
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest,
                                                                            "Empty SIP URI"));

            SipUriParser sipUriParser;
            if (!SipUriParser.TryParse(sipUri, out sipUriParser))
                throw new HttpResponseException(Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest,
                                                                            "Invalid SIP URI"));
        }
    }
}
