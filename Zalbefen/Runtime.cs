/*
 * Obsolete static shortcuts that forward to ServiceLocator and are hidden from editor completion.
 * Each getter looks the service up on every access, so it returns whatever is registered at that
 * moment, or null when nothing of that type is.
 */
using System;
using System.ComponentModel;
using Zalbefen.Services;

namespace Zalbefen
{
    [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use ServiceLocator.GetService<TService> instead.")]
    public static class Runtime
    {
        public static IDialogService DialogService
        {
            get
            {
                return ServiceLocator.GetService<IDialogService>();
            }
        }

        public static IExceptionService ExceptionService
        {
            get
            {
                return ServiceLocator.GetService<IExceptionService>();
            }
        }

        public static ITranslationService TranslationService
        {
            get
            {
                return ServiceLocator.GetService<ITranslationService>();
            }
        }
    }
}
