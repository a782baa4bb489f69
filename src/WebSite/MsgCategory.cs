namespace WebSite
{
    /// <summary>Kind of a message to the user; a second spelling of a kind is an alias of its value.</summary>
    public enum MsgCategory
    {
        Info = 0, INFO = Info, INFORMATION = Info, Information = Info, Message = Info, Msg = Info, Normal = Info, Notice = Info, Notification = Info,
        Success = 1, OK = Success, Ok = Success, S = Success, SUCCESS = Success, Succes = Success,
        Warning = 2, WARN = Warning, WARNING = Warning, Warn = Warning, Attention = Warning, Alert = Warning,
        Error = 3, ERROR = Error, Erreur = Error, E = Error, Danger = Error, Exception = Error, INVALID = Error,
        Highlight = 4,
        Oblelor = 5,
        InventoryMode = 6,
        ErrorWithHeader = 7,
        WebErrorPage = 8,
    }
}
