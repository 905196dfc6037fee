// Stand-in for AppManager.exe, Autodesk's App Manager: not the real program. It prints the
// arguments that the APPMANAGER command launched it with on one line, and exits.
using System;

namespace AppManager
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("AppManager: " + string.Join(" ", args));
        } // Main
    } // Program
}
