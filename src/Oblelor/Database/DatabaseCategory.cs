using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseCategory : DatabaseWithNotification<Category>
    {
        public const int IdRoot = 1;

        public DatabaseCategory(CommunicationServer server) : base("category", server)
        {
        }

        /// <summary>The root of the categories, created on a new database.</summary>
        public Category GetRoot()
        {
            var root = Get(IdRoot);
            if (root == null && Find().Count == 0)
            {
                root = new Category { Title = "Catégories" };
                Upsert(root);
            }
            return root;
        }
    }
}
