namespace FenneTor.Model
{
    /// <summary>
    /// Data is only meaningful when Success is true; its type depends on the call.
    /// </summary>
    public class OperationResult
    {
        public bool Success { get; set; }
        public object Data { get; set; }
    }
}
