using System;

namespace App
{
    /// <summary>
    /// The shortest program built on Zalbefen: it starts the shell.
    /// </summary>
    public sealed class App : Zalbefen.Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Start();
        }
    }
}
