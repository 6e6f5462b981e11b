/*
 * Kinds of authenticator parameter input: text, password or value list.
 */
namespace Zalbefen.Security
{
    public enum AuthenticatorParameterType
    {
        Text,
        Password,
        ListOfValues
    }
}
