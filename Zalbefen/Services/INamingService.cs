/*
 * Overridable service that converts words between singular and plural forms for its Culture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zalbefen.Services
{
    public interface INamingService : IOverridableService
    {
        CultureInfo Culture { get; }

        string Pluralize(string singular);

        string Singularize(string plural);
    }
}
