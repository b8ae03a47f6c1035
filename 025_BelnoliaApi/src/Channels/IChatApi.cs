namespace Belnolia.Api.Channels
{
    using Belnolia.Api.Models.Chat;

    /// <summary>
    /// IChatApi
    /// 
    /// Chat Api Conversation Builder
    /// </summary>
    public interface IChatApi
    {
        /// <summary>
        /// Ides a CreateConversation
        /// </summary>
        /// <returns>ChatConversation</returns>
        ChatConversation CreateConversation();

        /// <summary>
        /// Ides a CreateConversation
        /// </summary>
        /// <param name="firstPartyName">firstPartyName</param>
        /// <param name="firstPartyRole">firstPartyRole</param>
        /// <param name="firstPartyState">firstPartyState</param>
        /// <returns>ChatConversation</returns>
        ChatConversation CreateConversation(string firstPartyName, ChatPartyRole firstPartyRole, ChatPartyState firstPartyState = ChatPartyState.Available);
    }
}
