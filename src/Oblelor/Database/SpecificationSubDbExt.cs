namespace Oblelor.Database
{
    /// <summary>The specifications the shop needs (patches).</summary>
    public static class SpecificationSubDbExt
    {
        /// <summary>Creates the gift card's specification when it is missing (DatabaseSpecification.EnsureGiftCardExist).</summary>
        public static void EnsureGiftCardExist(DatabaseSpecification specifications, ISettings settings) => specifications.EnsureGiftCardExist(settings);
    }
}
