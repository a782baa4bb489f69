namespace Pos.Shared
{
    /// <summary>How Product.GetTitle writes a product's title.</summary>
    public enum DisplayTitleFormat
    {
        /// <summary>The title followed by the values of the variant (TitleWeb).</summary>
        WithAttribute = 1,
    }
}
