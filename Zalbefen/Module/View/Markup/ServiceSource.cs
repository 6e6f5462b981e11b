/*
 * A XAML markup extension that resolves a service instance. The ServiceType enum value chosen in
 * markup is mapped to its service interface type, and ServiceLocator is then asked for an object
 * of that type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup
{
    public sealed class ServiceSource : MarkupExtension
    {
        private static readonly Dictionary<ServiceType, Type> types = new Dictionary<ServiceType, Type>() {
            { ServiceType.AuthenticatorService, typeof(IAuthenticatorService) },
            { ServiceType.DialogService, typeof(IDialogService) },
            { ServiceType.ExceptionService, typeof(IExceptionService) },
            { ServiceType.ModuleService, typeof(IModuleService) },
            { ServiceType.ShellService, typeof(IShellService) },
            { ServiceType.TranslationService, typeof(ITranslationService) },
        };

        public ServiceSource()
        {
        }

        public ServiceSource(ServiceType serviceType)
        {
            this.ServiceType = serviceType;
        }

        public ServiceType ServiceType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ServiceLocator.GetServiceByType(GetServiceType(ServiceType));
        }

        /// <summary>
        /// An enum value that is not in the table falls back to IAuthenticatorService.
        /// </summary>
        private static Type GetServiceType(ServiceType type)
        {
            Type result;
            types.TryGetValue(type, out result);
            return result ?? typeof(IAuthenticatorService);
        }
    }
}
