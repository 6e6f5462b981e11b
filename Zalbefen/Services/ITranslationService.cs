/*
 * Holds an ordered set of translation providers, accepted as objects or as functions, and
 * translates ids in its Language. It also has a FallbackLanguage setting and change notifications
 * for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zalbefen.Translation;

namespace Zalbefen.Services
{
    public interface ITranslationService : INotifyPropertyChanged, ITranslationProvider
    {
        int Count { get; }

        string FallbackLanguage { get; set; }

        string Language { get; set; }

        IEnumerable<ITranslationProvider> Providers { get; }

        void Add(ITranslationProvider provider, int position = -1);

        void Add(Func<string, string, string> provider, int position = -1);

        string Translate(string id);
    }
}
