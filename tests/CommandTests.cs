/*
 * Checks how view-model methods become commands by name: which methods qualify, when CanExecute
 * flags let them run, and that flag changes are published on ViewModelExtensions.FlagChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Zalbefen.Module;

namespace Zalbefen.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Save is guarded by CanSave and Select takes the one allowed parameter. Move, with two
        /// parameters, and the generic Find are there to be rejected.
        /// </summary>
        public class Editor : INotifyPropertyChanged
        {
            private bool canSave;

            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            public string Selected { get; private set; }

            public bool CanSave
            {
                get { return canSave; }
                set { canSave = value; PropertyChanged(this, new PropertyChangedEventArgs("CanSave")); }
            }

            public int Saved { get; private set; }

            [CanExecute("CanSave")]
            public void Save() { Saved++; }

            public void Select(string item) { Selected = item; }

            public void Move(int from, int to) { }

            public T Find<T>() { return default(T); }
        }

        [Fact]
        public void CommandsRunViewModelMethodsWhileTheirFlagsAreTrue()
        {
            var editor = new Editor();
            var flags = new List<string>();
            using (ViewModelExtensions.FlagChanged.Subscribe(p => flags.Add(p.PropertyName)))
            {
                Assert.False(editor.CanCommandExecute("Save", null));
                // The subscription ends after this single set, so flags must hold exactly one
                // CanSave entry.
                editor.CanSave = true;
            }

            Assert.True(editor.CanCommandExecute("Save", null));
            Assert.Equal(new[] { "CanSave" }, flags);
            editor.ExecuteCommand("Save", null);
            editor.ExecuteCommand("Select", "second");
            Assert.Equal(1, editor.Saved);
            Assert.Equal("second", editor.Selected);

            Assert.True(editor.CanCommandExecute("Select", null));
            // Move is refused because it has two parameters, and Missing because no method has
            // that name.
            Assert.False(editor.CanCommandExecute("Move", null));
            Assert.False(editor.CanCommandExecute("Missing", null));
        }

        [Fact]
        public void OnlyPlainMethodsWithAtMostOneParameterAreCommands()
        {
            // DeclaredOnly also lists property and event accessors such as get_CanSave and
            // add_PropertyChanged; the expected list shows these are excluded too.
            var commands = typeof(Editor).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => m.IsValidCommandMethod()).Select(m => m.Name);

            Assert.Equal(new[] { "Save", "Select" }, commands.OrderBy(n => n));
        }
    }
}
