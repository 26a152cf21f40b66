/*
 * Console output helpers that write a message in a fixed or given colour and then restore the
 * colours that were set before the call, so coloured text does not spill into later output. Errors
 * use red text, warnings yellow, and success white on green, while WriteMessage takes both
 * colours. asLine chooses between WriteLine and Write.
 */
using System;

namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    class UIMessages
    {
        /// <summary>
        /// The colour is restored right after writing, so with asLine false, later text on the same
        /// line appears in the original colour.
        /// </summary>
        internal static void WriteErrorMessage(string message, bool asLine = true)
        {
            ConsoleColor orginalColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = ConsoleColor.Red;
            if(asLine)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                System.Console.Write(message); 
            }
            
            System.Console.ForegroundColor = orginalColor;
        }

        internal static void WriteWarningMessage(string message, bool asLine = true)
        {
            ConsoleColor orginalColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = ConsoleColor.Yellow;

            if (asLine)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                System.Console.Write(message);
            }

            System.Console.ForegroundColor = orginalColor;
        }

        /// <summary>
        /// Both background and foreground are changed, so both are saved and restored; otherwise
        /// the green background would carry over to later output.
        /// </summary>
        internal static void WriteSuccessMessage(string message, bool asLine = true)
        {
            ConsoleColor orginalBGColor = System.Console.BackgroundColor;
            ConsoleColor orginalFGColor = System.Console.ForegroundColor;
            System.Console.BackgroundColor = ConsoleColor.Green;
            System.Console.ForegroundColor = ConsoleColor.White;

            if (asLine)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                System.Console.Write(message);
            }

            System.Console.BackgroundColor = orginalBGColor;
            System.Console.ForegroundColor = orginalFGColor;
        }

        /// <summary>
        /// Program passes the current background to change only the text colour, while WriteHeader
        /// passes the background saved at startup.
        /// </summary>
        internal static void WriteMessage(string message, ConsoleColor backgroundColor, ConsoleColor foregroundColor, bool asLine = true)
        {
            ConsoleColor orginalBGColor = System.Console.BackgroundColor;
            ConsoleColor orginalFGColor = System.Console.ForegroundColor;
            System.Console.BackgroundColor = backgroundColor;
            System.Console.ForegroundColor = foregroundColor;

            if (asLine)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                System.Console.Write(message);
            }

            System.Console.BackgroundColor = orginalBGColor;
            System.Console.ForegroundColor = orginalFGColor;
        }
    }
}
