namespace Oblelor
{
    /// <summary>Holder of the translation helpers that pages import with "using static".</summary>
    public static class TranslationRegister
    {
    }
}
