/*
 * Two bases for translation providers: one whose Refresh does nothing and whose Translate returns
 * null, and a decorator that forwards both calls to a wrapped provider, letting subclasses
 * override just the calls they change.
 */
namespace Zalbefen.Translation
{
    public abstract class TranslationProvider : ITranslationProvider
    {
        public virtual void Refresh()
        {
        }

        public virtual string Translate(string id, string language)
        {
            return null;
        }
    }

    public abstract class DecoratorTranslationProvider : ITranslationProvider
    {
        private readonly ITranslationProvider provider;

        protected DecoratorTranslationProvider(ITranslationProvider provider)
        {
            this.provider = provider;
        }

        public virtual void Refresh()
        {
            provider.Refresh();
        }

        public virtual string Translate(string id, string language)
        {
            return provider.Translate(id, language);
        }
    }
}
