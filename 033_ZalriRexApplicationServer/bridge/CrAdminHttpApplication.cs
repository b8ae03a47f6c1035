// Bridge until the admin add-on's project (005_Belnolia/CrAdminServer.csproj) is in the tree: it then
// replaces this file (CRDefaultController.csproj). Only what TortaVik reads of it; no admin application
// is ever this type, so TortaVik behaves as with no admin application in the domain.
namespace Belnolia.Applications
{
    internal class CrAdminHttpApplication
    {
        public string UploadPublicPath { get { return null; } }
    }
}
