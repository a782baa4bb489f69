using Pos.Shared;

namespace Oblelor.Modules.Probance
{
    /// <summary>How Probance names a product: the model (the variants' group) and the article (the variant), as in its catalogue file.</summary>
    public class ProbanceProduitArticle
    {
        public string ProductId { get; set; }
        public string ArticleId { get; set; }

        public static ProbanceProduitArticle Convert(IDatabase db, Product product) => new ProbanceProduitArticle
        {
            ProductId = product.GroupByKeyOrId,
            ArticleId = product.Id.ToString(),
        };
    }
}
