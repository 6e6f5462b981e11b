/*
 * Disposable module contract that exposes the module's definition to callers.
 */
using Zalbefen.Mapping;
using System;

namespace Zalbefen.Module
{
    public interface IModule : IDisposable
    {
        ModuleDefinition ModuleDefinition { get; }
    }
}
