namespace Belnolia.Client
{
    public class WrapupCommand : BaseCommand
    {
        /// <summary>
        /// Hands the link and the ExtendWrapup code to BaseCommand, adding nothing else.
        /// </summary>
        public WrapupCommand(HttpLink link) : base(link, CommandCodes.ExtendWrapup)
        {

        }
    }
}
