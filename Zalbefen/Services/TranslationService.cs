/*
 * Resolves translation ids through one shared, ordered list of providers. It asks each provider in
 * turn for the requested language, then for the fallback language, and returns the id itself when
 * no provider answers. Language and FallbackLanguage are normalized to CultureInfo names and raise
 * PropertyChanged only on a real change. The service also implements ITranslationProvider, so its
 * Translate and Refresh have the provider's shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Zalbefen.Translation;

namespace Zalbefen.Services
{
    internal sealed class TranslationService : ITranslationService, INotifyPropertyChanged, ITranslationProvider
    {
        public static readonly ITranslationService Instance = new TranslationService();

        /// <summary>
        /// GetCultureInfo normalizes casing, so this stores "en-US".
        /// </summary>
        private string _FallbackLanguage = CultureInfo.GetCultureInfo("en-us").Name;
        private string _Language = CultureInfo.CurrentCulture.Name;
        private readonly List<ITranslationProvider> _Providers = new List<ITranslationProvider>();
        /// <summary>
        /// Starts as an empty delegate so it is never null and SendPropertyChanged can invoke it
        /// without a check. Subscribers cannot remove it because they hold no reference to it.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedHandler = delegate { };

        private TranslationService()
        {
        }

        #region ITranslationService

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.PropertyChangedHandler += value; }
            remove { this.PropertyChangedHandler -= value; }
        }

        public int Count
        {
            get { return _Providers.Count; }
        }

        public string FallbackLanguage
        {
            get { return _FallbackLanguage; }
            // An unknown culture name throws from GetCultureInfo. After normalization, "EN-us" and
            // "en-US" count as the same value and raise nothing.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                value = CultureInfo.GetCultureInfo(value).Name;

                if (_FallbackLanguage != value)
                {
                    _FallbackLanguage = value;
                    SendPropertyChanged("FallbackLanguage");
                }
            }
        }

        public string Language
        {
            get { return _Language; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                value = CultureInfo.GetCultureInfo(value).Name;

                if (_Language != value)
                {
                    _Language = value;
                    // Keeps WPF formatting and language-dependent rendering in the main window in
                    // step with the chosen language; a shell window made later takes it when created.
                    var mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
                    if (mainWindow != null)
                        mainWindow.Language = XmlLanguage.GetLanguage(value);
                    SendPropertyChanged("Language");
                }
            }
        }

        public IEnumerable<ITranslationProvider> Providers
        {
            get { return _Providers.AsReadOnly(); }
        }

        /// <summary>
        /// Any position outside 0 to Count - 1 appends. For example, with two providers, position 5
        /// or -1 appends, and position 0 puts the new provider first, so it is asked first.
        /// </summary>
        public void Add(ITranslationProvider provider, int position = -1)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (position < 0 || position >= _Providers.Count)
                _Providers.Add(provider);
            else
                _Providers.Insert(position, provider);

            SendPropertyChanged("Providers");
            SendPropertyChanged("Count");
        }

        public void Add(Func<string, string, string> provider, int position = -1)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            Add(new DelegateTranslationProvider(null, provider), position);
        }

        public string Translate(string id)
        {
            return Translate(id, null);
        }

        /// <summary>
        /// The requested language is lowercased, so "de-DE" reaches providers as "de-de".
        /// FallbackLanguage is passed as stored, for example "en-US". The fallback pass is skipped
        /// when the two match ignoring case.
        /// </summary>
        public string Translate(string id, string language)
        {
            if (id == null)
                throw new ArgumentNullException("id", "Can not translate null string.");

            language = (language ?? Language).ToLowerInvariant();

            // The query is lazy, so FirstOrDefault stops at the first non-null answer and later
            // providers are not asked.
            string result = (from p in _Providers
                             let r = p.Translate(id, language)
                             where r != null
                             select r).FirstOrDefault();

            if (result == null && !language.Equals(FallbackLanguage, StringComparison.InvariantCultureIgnoreCase))
            {
                result = (from p in _Providers
                          let r = p.Translate(id, FallbackLanguage)
                          where r != null
                          select r).FirstOrDefault();
            }

            return result ?? id;
        }

        public void Refresh()
        {
            _Providers.Run(p => p.Refresh());
        }

        #endregion

        #region Private members

        private void SendPropertyChanged(string propertyName)
        {
            // CompareExchange with null for both arguments is an atomic read of the field and
            // never changes it.
            var handler = Interlocked.CompareExchange(ref this.PropertyChangedHandler, null, null);
            handler(this, Extensions.PropertyChangedArgsCache.Get(propertyName));
        }

        #endregion

        /// <summary>
        /// Adapts a translate delegate, and an optional refresh action, to ITranslationProvider. A
        /// null refresh makes Refresh do nothing.
        /// </summary>
        private sealed class DelegateTranslationProvider : ITranslationProvider
        {
            private readonly Action refresh;
            private readonly Func<string, string, string> translate;

            public DelegateTranslationProvider(Action refresh, Func<string, string, string> translate)
            {
                this.refresh = refresh;
                this.translate = translate;
            }

            public void Refresh()
            {
                if (refresh != null)
                    refresh();
            }

            public string Translate(string id, string language)
            {
                return translate(id, language);
            }
        }
    }
}
