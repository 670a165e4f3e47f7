namespace LORVINOR.Services
{
    //! Enumerates types of social network.
    public enum SocialType
    {
        /// <summary>
        /// Facebook is the first member, so it is the default value of a SocialType field.
        /// </summary>
        Facebook,
        GooglePlus
    }
}
