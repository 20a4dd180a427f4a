/*
 * Holds the claim type names used for token claims, such as the firm, staff and integration ids,
 * as shared strings.
 */
namespace QBNeedles.Needles
{
    public static class NeedlesClaims
    {
        /// <summary>
        /// The fields are static but not readonly, so a write anywhere changes the name for every
        /// reader.
        /// </summary>
        static public string FirmId = "FirmId";
        static public string StaffId = "Sid";
        static public string StaffCode = "unique_name";
        static public string StaffRoles = "role";
        static public string IntegrationId = "IntegrationId";
        static public string TimeZone = "TimeZone";
        static public string Token = "Token";
        static public string Modules = "Modules";
        static public string StaffEmail = "Email";
        static public string StaffNickname = "Nickname";
        static public string StaffFullName = "FullName";
    }
}
