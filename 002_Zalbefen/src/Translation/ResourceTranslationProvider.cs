using System.Globalization;
using System.Resources;

namespace Zalbefen.Translation
{
    /// <summary>
    /// Answers from a resource manager in the asked language, with the resource manager's own
    /// fallback to parent and neutral resources; null when it has no such string.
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
            return resourceManager.GetString(id, CultureInfo.GetCultureInfo(language));
        }
    }
}
