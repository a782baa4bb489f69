/*
 * The specification table, and the check that the gift card specification exists.
 */
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseSpecification : DatabaseWithNotification<Specification>
    {
        public DatabaseSpecification(CommunicationServer server) : base("Specifications", server)
        {
        }

        /// <summary>The specification of gift cards; its id is in the setting IdSpecificationGiftCard.</summary>
        public void EnsureGiftCardExist(ISettings settings)
        {
            // An unset or non-numeric setting becomes id 0. When no specification has that id, a
            // new one is created and its id is stored in the setting, so the next call finds it.
            if (Get(Pos.Shared.Util.StrToInt(settings.Get("IdSpecificationGiftCard"), 0)) == null)
            {
                var giftCard = new Specification { Name = "Carte cadeau" };
                Upsert(giftCard);
                settings.Update("IdSpecificationGiftCard", giftCard.Id);
            }
        }
    }
}
