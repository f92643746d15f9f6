/*
 * Declares an internal chat type that holds no data and does nothing beyond construction.
 */
namespace CyveTix.App.Models.Chat
{
    class ChatLine
    {
        public ChatLine()
        {

        }
    }
}
