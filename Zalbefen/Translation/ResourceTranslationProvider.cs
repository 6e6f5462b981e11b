using System.Globalization;
using System.Resources;

namespace Zalbefen.Translation
{
    /// <summary>
    /// Answers from the first resource set that the resource manager holds for the asked culture
    /// or one of its parents, short of the invariant culture; null when it holds none of them or
    /// no such string, so that the translation service's other providers and fallback decide.
    /// </summary>
    public class ResourceTranslationProvider : TranslationProvider
    {
        private readonly ResourceManager resourceManager;

        public ResourceTranslationProvider(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        public override void Refresh()
        {
            resourceManager.ReleaseAllResources();
        }

        public override string Translate(string id, string language)
        {
            for (var culture = CultureInfo.GetCultureInfo(language); culture.Name.Length > 0; culture = culture.Parent)
            {
                var resources = resourceManager.GetResourceSet(culture, true, false);
                if (resources != null)
                    return resources.GetString(id);
            }
            return null;
        }
    }
}
