// Stand-in for the suite's localization library: one plain English text per key its callers
// read, with the {n} placeholders they format.
namespace AspenTech.AspenOperatorTraining.Localization
{
    public static class AOTResource
    {
        public static string PROGRAM_NAME => "Instructor Station";
        public static string GLOBAL_PROPERTY_USER_ROLES_ADMIN => "Administrator";
        public static string GLOBAL_PROPERTY_USER_ROLES_OPERATOR => "Operator";
        public static string LOGIN_ERROR_PASSWORD_NOT_MATCH => "The passwords do not match.";
        public static string MESSAGE_GLOBAL_PROPERTY_USER_ROLES_EXIST => "The logon name '{0}' already exists.";
        public static string MESSAGE_GLOBAL_PROPERTY_USER_ROLES_LOGONNAME_EMPTY => "The user '{0}' has no logon name.";
        public static string MESSAGE_GLOBAL_PROPERTY_USER_ROLES_NO_ADMIN => "No user has the administrator role. Continue?";
        public static string MESSAGE_GLOBAL_PROPERTY_USER_ROLES_NO_DATA => "There are no users.";
        public static string MESSAGE_GLOBAL_PROPERTY_USER_ROLES_USERNAME_EMPTY => "A user has no name.";
    }
}
