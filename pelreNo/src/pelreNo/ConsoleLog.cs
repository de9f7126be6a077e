/*
 * Writes log lines to a console window that the first OnConsole call allocates; before that call,
 * WriteLine drops its text.
 */
using System;

namespace pelreNo
{
    public static class ConsoleLog
    {
        /// <summary>
        /// Guards AllocConsole so repeated OnConsole calls allocate the console only once.
        /// </summary>
        private static bool onconsole = false;
        public static void OnConsole()
        {
            if (!onconsole)
            {
                NativeMethods.AllocConsole();
                onconsole = true;
            }
        }

        public static void WriteLine(object text)
        {
            if (onconsole)
            {
                Console.WriteLine(text);
            }
        }
    }
}
