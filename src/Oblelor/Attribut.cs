namespace Oblelor
{
    /// <summary>An attribute of products, such as size or colour (table attributs).</summary>
    public class Attribut : StandardObject
    {
    }
}
