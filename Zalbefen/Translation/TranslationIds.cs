/*
 * Constant translation ids for built-in shell texts, passed to translation lookups in place of
 * literal strings. Each id is v_ followed by a four-digit sequence number, and every constant has
 * a distinct value.
 */
namespace Zalbefen.Translation
{
    public static class TranslationIds
    {
        /// <summary>
        /// Being const, these values are compiled into each referencing assembly, so changing one
        /// means rebuilding those callers.
        /// </summary>
        public const string SignOut = "v_0001";
        public const string ActiveModules = "v_0002";
        public const string SignIn = "v_0003";
        public const string SaveModule = "v_0004";
        public const string ThisModuleContainsUnsavedChanges = "v_0005";
        public const string Save = "v_0006";
        public const string DontSave = "v_0007";
        public const string Cancel = "v_0008";
        public const string SigningInPleaseWait = "v_0009";
        public const string ErrorWhileConnectingToRepository = "v_0010";
        public const string SaveModules = "v_0011";
        public const string TheseModulesContainUnsavedChanges = "v_0012";
        public const string Username = "v_0013";
        public const string Password = "v_0014";
        public const string Configuration = "v_0015";
        public const string Logon = "v_0016";
        public const string By = "v_0017";
        public const string Minimize = "v_0018";
        public const string Maximize = "v_0019";
        public const string Close = "v_0020";
        public const string Back = "v_0021";
        public const string Forward = "v_0022";
        public const string ToggleFullScreen = "v_0023";
        public const string CloseModule = "v_0024";
        public const string UnableToLogin = "v_0025";
        public const string ExceptionMoreDetails = "v_0026";
        public const string OKButton = "v_0027";
        public const string CancelButton = "v_0028";
        public const string WelcomeMessage = "v_0029";
        public const string CloseSelectedModule = "v_0030";            
        /// <summary>
        /// A new id continues the sequence after v_0031 and must not reuse an existing value, since
        /// lookups match on the string.
        /// </summary>
        public const string NoAvailableModules = "v_0031";
    }
}
