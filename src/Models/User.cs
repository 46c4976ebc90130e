/*
 * A stored app user: an email, a password and two boolean flags, kept in the Users table.
 */
namespace SierraStep.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsActive { get; set; }
        public bool AutoLogin { get; set; }
    }
}
