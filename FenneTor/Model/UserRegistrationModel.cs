namespace FenneTor.Model
{
    public class UserRegistrationModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Login { get; set; }
        public bool IsExternal { get; set; }
        /// <summary>
        /// The access justification text.
        /// </summary>
        public string Role { get; set; }
        public string Country { get; set; }
        public int EntityId { get; set; }
    }

    /// <summary>
    /// An organization a new user can register under.
    /// </summary>
    public class UserEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
