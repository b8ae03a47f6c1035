using System.Web.Http;

namespace Belnolia.Api
{
    /// <summary>
    /// The asset upload controller (files and prompt voice contents) whose actions the swagger document gives
    /// a file body (ManualOpenApiOperationProcessor). Its actions are not in this tree: the admin service
    /// they upload through (IAdminApi) has no implementation, so the class stays abstract and is no route.
    /// </summary>
    public abstract class UpdateAssetsController : ApiController
    {
        public abstract IHttpActionResult PutFile();
        public abstract IHttpActionResult PostFile();
        public abstract IHttpActionResult PutFileWithId();
        public abstract IHttpActionResult PostFileWithId();
        public abstract IHttpActionResult PostPromptVoiceContent();
        public abstract IHttpActionResult PutPromptVoiceContent();
        public abstract IHttpActionResult PostPromptChildVoiceContent();
        public abstract IHttpActionResult PutPromptChildVoiceContent();
    }
}
