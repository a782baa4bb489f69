using System.Linq;
using Oblelor.Models;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseSticker : DatabaseWithNotification<Sticker>
    {
        public DatabaseSticker(CommunicationServer server) : base("stickers", server)
        {
        }

        /// <summary>Creates the first sticker when there is none, and returns it; null when stickers exist.</summary>
        public Sticker CreateDefaultSticker()
        {
            if (Find().Any())
            {
                return null;
            }
            var sticker = new Sticker();
            Upsert(sticker);
            return sticker;
        }
    }
}
