namespace Oblelor.Api
{
    /// <summary>A handler that the start routes at its HandlerPath.</summary>
    public interface IAjaxHandler
    {
        string HandlerPath { get; }
    }
}
