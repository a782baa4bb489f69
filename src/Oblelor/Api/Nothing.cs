namespace Oblelor.Api
{
    /// <summary>The input of an API that takes none.</summary>
    public class Nothing
    {
    }
}
