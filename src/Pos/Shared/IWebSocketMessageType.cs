namespace Pos.Shared
{
    /// <summary>A message that the communication server sends to the admin pages' scripts, in JSON; Type tells which.</summary>
    public interface IWebSocketMessageType
    {
        string Type { get; }
    }
}
