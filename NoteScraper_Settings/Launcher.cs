/*
 * STA-threaded entry point that forwards straight to the settings program's Main.
 */
using System;
using System.Runtime.CompilerServices;

internal class Launcher
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    [STAThread]
    static void Main()
    {
        NoteScraper_Settings.Program.Main();
    }
}
