namespace FenneTor.Model
{
    /// <summary>
    /// ErrorCode 0 means Password holds the generated password.
    /// </summary>
    public class PasswordModel
    {
        public int ErrorCode { get; set; }
        public string Password { get; set; }
    }
}
