namespace Oblelor
{
    /// <summary>The answer of an API that tells whether it did its job, with a message and, on failure, what went wrong.</summary>
    public class ApiResponseSimple
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }

        public static ApiResponseSimple Ok(string message) => new ApiResponseSimple { Success = true, Message = message };

        public static ApiResponseSimple Failure(string message, object data) => new ApiResponseSimple { Message = message, Data = data };
    }
}
