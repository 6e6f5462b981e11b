/*
 * Source of translated strings by id and language, reloadable through Refresh.
 */
namespace Zalbefen.Translation
{
    public interface ITranslationProvider
    {
        void Refresh();

        string Translate(string id, string language);
    }
}
