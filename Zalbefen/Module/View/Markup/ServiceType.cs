/*
 * Enumerates six service kinds, one value for each named service.
 */
namespace Zalbefen.Module.View.Markup
{
    public enum ServiceType
    {
        AuthenticatorService,
        DialogService,
        ExceptionService,
        ModuleService,
        ShellService,
        TranslationService
    }
}
