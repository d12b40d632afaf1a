namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// Gives the licence number and code of the program's user.
    /// </summary>
    public interface IUserLicenceProvider
    {
        UserLicence GetLicenceNumberAndCode();

        bool Init(bool reload = false);
    }
}
