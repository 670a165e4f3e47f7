namespace FENREREN.Admin
{
    /// <summary>
    /// Credentials of an admin user.
    /// </summary>
    public interface IAdminSettings
    {
        string AdminId { get; }

        string AdminSecret { get; }
    }
}
