/*
 * Checks how the translation service picks an answer. The tests expect providers to be asked in
 * the order they were added, with the first non-null string winning. A language that no provider
 * answers falls back to the service's fallback language, and an id that nobody knows comes back
 * unchanged. A second test pins the resource provider to its English strings.
 */
using Zalbefen.Properties;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// Answers only ids starting with "tests.", and only for its own language, compared
        /// case-insensitively, by putting its text in front of the id. For example, ("de-DE",
        /// "erst:") turns "tests.one" into "erst:tests.one". It returns null otherwise, so the
        /// service moves on to the next provider.
        /// </summary>
        private sealed class Dictionary : TranslationProvider
        {
            private readonly string language;
            private readonly string text;

            public Dictionary(string language, string text)
            {
                this.language = language;
                this.text = text;
            }

            public override string Translate(string id, string language)
            {
                return id.StartsWith("tests.") && string.Equals(language, this.language, StringComparison.OrdinalIgnoreCase) ? text + id : null;
            }
        }

        [Fact]
        public void ProvidersAreAskedInOrderThenInTheFallbackLanguage()
        {
            var service = ServiceLocator.GetService<ITranslationService>();
            service.Add(new Dictionary("de-DE", "erst:"));
            service.Add(new Dictionary("de-DE", "dann:"));
            service.Add(new Dictionary(service.FallbackLanguage, "en:"));
            // The delegate compares the language in lower case while the call passes "nl-NL", so
            // the test expects the service to lower-case the language before asking delegates. The
            // sign-in delegate below relies on the same.
            service.Add((id, language) => id == "tests.delegate" && language == "nl-nl" ? "vertaald" : null, 0);
            service.Add(new ResourceTranslationProvider(Resources.ResourceManager));
            service.Add((id, language) => id == TranslationIds.SignIn && language == "de-de" ? "Anmelden" : null);

            // Both de-DE dictionaries answer, and the one added first wins.
            Assert.Equal("erst:tests.one", service.Translate("tests.one", "de-DE"));
            // No provider knows fr-FR, so the answer comes from the dictionary registered for the
            // fallback language.
            Assert.Equal("en:tests.one", service.Translate("tests.one", "fr-FR"));
            Assert.Equal("vertaald", service.Translate("tests.delegate", "nl-NL"));
            Assert.Equal("unknown", service.Translate("unknown", "fr-FR"));
            // The dictionaries ignore ids without the "tests." prefix and the resources have no
            // de-de entry, so only the last delegate answers.
            Assert.Equal("Anmelden", service.Translate(TranslationIds.SignIn, "de-DE"));
            Assert.Equal("Sign in", service.Translate(TranslationIds.SignIn, "fr-FR"));
        }

        [Fact]
        public void TheResourceStringsAnswerTheirIds()
        {
            var provider = new ResourceTranslationProvider(Resources.ResourceManager);

            // Both en-us and en-gb get the same English strings, while another language or an
            // unknown id yields null rather than the id.
            Assert.Equal("Welcome {0}", provider.Translate(TranslationIds.WelcomeMessage, "en-us"));
            Assert.Equal("Sign in", provider.Translate(TranslationIds.SignIn, "en-gb"));
            Assert.Null(provider.Translate(TranslationIds.SignIn, "de-de"));
            Assert.Null(provider.Translate("tests.none", "en-us"));
        }
    }
}
