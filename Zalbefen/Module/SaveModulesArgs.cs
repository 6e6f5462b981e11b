/*
 * Holds the modules with unsaved changes for a save prompt and turns the user's choice into a
 * PreviewSaveResult. Each action ends in CloseWithResult, which stores Result and then closes the
 * dialog through the dialog service. The exception is a save that has failures, which keeps the
 * dialog open with only the failed modules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Module
{
    public class SaveModulesArgs : ViewModelBase
    {
        public SaveModulesArgs(ModuleInstance[] pendingChanges)
        {
            if (pendingChanges == null)
                throw new ArgumentNullException("pendingChanges");

            pendingChanges.Run(module =>
            {
                // Reset errors to properly handle errors that are fixed outside of the dialog.
                module.LastError = null;
            });

            Initialize(pendingChanges);
        }

        protected void Initialize(ModuleInstance[] pendingChanges)
        {
            // The arrays are compared by reference, so notifications fire only when a different
            // array is supplied. An empty array gives IsMulti false.
            if (this.PendingChanges != pendingChanges)
            {
                this.PendingChanges = pendingChanges;
                this.IsMulti = pendingChanges.Length > 1;

                SendPropertyChanged("PendingChanges");
                SendPropertyChanged("IsMulti");
            }
        }

        [DisplayName(TranslationIds.Cancel)]
        public virtual void Cancel()
        {
            CloseWithResult(PreviewSaveResult.Cancel);
        }

        [DisplayName(TranslationIds.DontSave)]
        public virtual void DiscardChanges()
        {
            CloseWithResult(PreviewSaveResult.DiscardChanges);
        }

        [DisplayName(TranslationIds.Save)]
        public virtual void SaveChanges()
        {
            // Every module is attempted even after one fails, and the failures are gathered here.
            // For example, with three pending modules of which one throws, PendingChanges becomes
            // a one-element array, IsMulti turns false and the dialog stays open.
            var pendingChangesFailedToSave = new List<ModuleInstance>();
            foreach (var instance in PendingChanges)
                SaveModule(instance, pendingChangesFailedToSave);

            if (pendingChangesFailedToSave.Count == 0)
                CloseWithResult(PreviewSaveResult.SaveChanges);
            else
                Initialize(pendingChangesFailedToSave.ToArray());
        }

        protected virtual void SaveModule(ModuleInstance moduleInstance, List<ModuleInstance> failedInstances)
        {
            try
            {
                moduleInstance.SaveChanges();
            }
            catch (System.Exception ex)
            {
                // The exception is kept on the module and logged instead of rethrown, so the
                // remaining modules still get saved.
                moduleInstance.LastError = ex;
                ServiceLocator.GetService<IExceptionService>().Log(ex);
                failedInstances.Add(moduleInstance);
            }
        }

        protected virtual void CloseWithResult(PreviewSaveResult result)
        {
            // Result is set before the dialog is closed so that it is already in place when
            // closing happens.
            Result = result;

            ((Zalbefen.Windows.IDialog)ServiceLocator.GetService<IDialogService>()).CloseDialog();
        }

        public PreviewSaveResult Result { get; private set; }

        public ModuleInstance[] PendingChanges { get; private set; }

        public bool IsMulti { get; private set; }
    }
}
