/*
 * Overridable service that turns exceptions into display messages and logs them.
 */
using System;

namespace Zalbefen.Services
{
    public interface IExceptionService : IOverridableService
    {
        string GenerateMessage(Exception ex);

        void Log(Exception ex);
    }
}
