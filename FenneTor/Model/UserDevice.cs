namespace FenneTor.Model
{
    /// <summary>
    /// This phone's push registration: the id the server gave it (0 until registered) and the
    /// last push token.
    /// </summary>
    public class UserDevice
    {
        public int userId { get; set; }
        public string refreshToken { get; set; }
    }
}
